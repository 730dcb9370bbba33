/*
 * Turns any value, from a single primitive to nested arrays, dictionaries and other enumerables,
 * into one line of text appended to a StringBuilder. Format(Object) creates the builder and hands
 * off to Format(Object, StringBuilder), which picks an output form by the exact runtime type and
 * calls FormatElement for each collection element, key and value. FormatElement repeats the same
 * dispatch but carries a depth that rises by one per nesting level, and it writes an ellipsis once
 * that depth passes MaximumDepth. Strings, chars and other objects are written in double quotes
 * after escaping, and dates and time spans in apostrophes. The number, boolean and date formats,
 * the sorting switches and the type formatters are fields inherited from DataFormatter, and Copy
 * transfers them field by field.
 */
using System;
using System.Collections;
using System.Text;
using LANRORIA.Logger.Logging.Common;

namespace LANRORIA.Logger.Logging.DataFormatters
{
	/// <summary>
	/// Converts object graphs into a text representation.
	/// </summary>
    public sealed class FlatDataFormatter : DataFormatter
    {
		// Formatting constants
        private const string TIMESTAMP_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";
        /// <summary>
        /// The double quote surrounds strings, chars and objects, so EscapeString must turn every
        /// quote inside the text into QUOTE_ESCAPE to keep the closing quote unambiguous.
        /// </summary>
        private const string QUOTE = "\"";
        /// <summary>
        /// The apostrophe surrounds DateTime and TimeSpan output, so EscapeDateTime escapes it
        /// instead of the double quote.
        /// </summary>
        private const string APOSTROPHE = "'";
        private const string BLANK_STRING = "";
        /// <summary>
        /// Written between the day count and the hour count of a TimeSpan, giving the 'P…DT…H…M…S'
        /// shape.
        /// </summary>
        private const string DT = "DT";
        /// <summary>
        /// Replaces any element whose nesting depth exceeds MaximumDepth; see FormatElement.
        /// </summary>
        private const string ELLIPSIS = "...";
        /// <summary>
        /// Placed between collection elements and also between the key and value inside each
        /// dictionary pair, so a pair reads (key, value).
        /// </summary>
        private const string ELEMENT_SEPARATOR = ", ";
        private const string PAD = "  ";
        /// <summary>
        /// Written for a null passed to Format(Object, StringBuilder) and for every null element,
        /// key or value. The single-argument Format returns an empty string for a null argument
        /// instead.
        /// </summary>
        private const string NULL_VALUE = "NULL";
        /// <summary>
        /// EscapeString and EscapeDateTime replace BACKSLASH with BACKSLASH_ESCAPE before any other
        /// replacement.
        /// </summary>
        private const string BACKSLASH = "\\";
        private const string BACKSLASH_ESCAPE = "\\\\";
        /// <summary>
        /// Each escape below is a backslash followed by the escaped character, or by n for a line
        /// feed.
        /// </summary>
        private const string APOSTROPHE_ESCAPE = "\\'";
        private const string QUOTE_ESCAPE = "\\\"";
        private const string NEW_LINE_ESCAPE = "\\n";
        /// <summary>
        /// Only the line feed character is rewritten as backslash-n. A carriage return or other
        /// control character passes through EscapeString unchanged.
        /// </summary>
        private static string NEW_LINE_VALUE = "\n";
        private const char SPACE_CHAR = ' ';
        private const char QUOTE_CHAR = '\"';
        private const char APOSTROPHE_CHAR = '\'';
        private const char NEW_LINE_CHAR = '\n';
        private const char COLON_CHAR = ':';
        private const char HYPHEN_CHAR = '-';
        private const char PERIOD_CHAR = '.';
        private const char T_CHAR = 'T';
        private const char P_CHAR = 'P';
        private const char H_CHAR = 'H';
        private const char M_CHAR = 'M';
        private const char S_CHAR = 'S';
        private const char BACKSLASH_CHAR = '\\';
        private const char OPEN_BRACKET_CHAR = '[';
        private const char CLOSE_BRACKET_CHAR = ']';
        private const char OPEN_PARENTHESIS_CHAR = '(';
        private const char CLOSE_PARENTHESIS_CHAR = ')';
        /// <summary>
        /// Plain stored text behind the Prefix property. Copy carries it to the new instance
        /// together with suffix.
        /// </summary>
        private string prefix;
        private string suffix;

        // A few useful string arrays for pre-computing common string values
        static string[] yearStrings = Constants.YearStrings;
        /// <summary>
        /// Indexed directly by month, day, hour, minute and second in the table-based DateTime
        /// path, so it needs an entry for every index from 0 through 59.
        /// </summary>
        static string[] dateStrings = Constants.DateStrings;
        /// <summary>
        /// Indexed by DateTime.Millisecond and TimeSpan.Milliseconds, so it needs an entry for
        /// every index from 0 through 999.
        /// </summary>
        static string[] millisecondStrings = Constants.MillisecondStrings;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlatDataFormatter" /> class.
        /// </summary>
        public FlatDataFormatter() : base()
        {
            // Because a format string is set here, DateTime values go through
            // DateTime.ToString(format) by default. The table-based path in the formatting methods
            // runs only after dateTimeFormat has been set to null.
            this.dateTimeFormat = TIMESTAMP_FORMAT;
        }
        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        /// <value>The prefix.</value>
        public string Prefix
        {
            get
            {
                // Returns the stored value as is, which is null until set.
                return this.prefix;
            }
            set
            {
                // No check is made, so null or empty text is stored as given.
                this.prefix = value;
            }
        }
        /// <summary>
        /// Gets or sets the suffix.
        /// </summary>
        /// <value>The suffix.</value>
        public string Suffix
        {
            get
            {
                // Returns the stored value as is, which is null until set.
                return this.suffix;
            }
            set
            {
                // No check is made, so null or empty text is stored as given.
                this.suffix = value;
            }
        }
        /// <summary>
        /// Obtains a copy of this instance, where all public properties are copied to the newly creatd instance.
        /// </summary>
        /// <returns>Returns a copy of this instance.</returns>
        public override DataFormatter Copy()
        {
            // The constructor sets dateTimeFormat to TIMESTAMP_FORMAT, but the assignment below
            // replaces it with this instance's value, including null.
            FlatDataFormatter f = new FlatDataFormatter();

            // Each type formatter is passed through its own Copy before it is added, so the new
            // instance is not handed the same TypeFormatter objects this one holds.
            foreach (TypeFormatter tf in this.TypeFormatters)
            {
                f.AddTypeFormatter(tf.Copy());
            }
            // These fields are inherited from DataFormatter. Any field that should travel to a
            // copy must be assigned here, because nothing else in this method copies state.
            f.dateTimeFormat = this.dateTimeFormat;
            f.decimalFormat = this.decimalFormat;
            f.doubleFormat = this.doubleFormat;
            f.falseValue = this.falseValue;
            f.floatFormat = this.floatFormat;
            f.integerFormat = this.integerFormat;
            f.isKeySortingEnabled = this.isKeySortingEnabled;
            f.isListSortingEnabled = this.isListSortingEnabled;
            f.longFormat = this.longFormat;
            f.trueValue = this.trueValue;
            f.prefix = this.prefix;
            f.suffix = this.suffix;

            // The result is returned as the base type, so callers holding a DataFormatter can copy
            // it without knowing the concrete class.
            return f;
        }
        /// <summary>
        /// Formats the specified data.
        /// <para>The provided data is converted into a text representation. The supported 
        /// data formats include primitives, single objects and arbitrarily-deep collections including object graphs. 
        /// The specific data forms that are supported include primitives (i.e. <see cref="System.String" />, 
        /// <see cref="System.Boolean" />, <see cref="System.Char" />, <see cref="System.Byte" />, <see cref="System.SByte" />, <see cref="System.Decimal" />,
        /// <see cref="System.Double" />, <see cref="System.Single" />, <see cref="System.Int32" />, <see cref="System.UInt32" />, 
        /// <see cref="System.Int64" />, <see cref="System.UInt64" />, <see cref="System.Int16" />, <see cref="System.UInt16" />), 
        /// arrays of primitives, <see cref="System.DateTime"/> objects, <see cref="System.TimeSpan"/> objects, 
        /// <see cref="System.Array"/>, <see cref="System.Collections.IList"/>, <see cref="System.Collections.IDictionary"/> and 
        /// generic iterable classes.</para>
        /// <para>All primitives are displayed in their native format. Method <see cref="O:System.Object.ToString"/> is used to 
        /// format all primitives and all custom data formats. To modify the formating for primitive data types a 
        /// <see cref="AddTypeFormatter(System.Type, System.String)">Type-specific format</see> may be created.
        /// The specified format is used consistently and exclusively for the associated type. Specific formats exist for 
        /// <see cref="DataFormatter.BYTE">System.Byte</see>, <see cref="DataFormatter.SBYTE">System.SByte</see>,
        /// <see cref="DataFormatter.DOUBLE">System.Double</see>, <see cref="DataFormatter.SINGLE">System.Single</see>, 
        /// <see cref="DataFormatter.INT32">System.Int32</see>, <see cref="DataFormatter.UINT32">System.UInt32</see>, 
        /// <see cref="DataFormatter.INT64">System.Int64</see>, <see cref="DataFormatter.UINT64">System.UInt64</see>, 
        /// <see cref="DataFormatter.INT16">System.Int16</see>, <see cref="DataFormatter.UINT16">System.UInt16</see>, 
        /// <see cref="DataFormatter.DECIMAL">System.Decimal</see>, and <see cref="DataFormatter.DATE_TIME">System.DateTime</see>.
        /// </para>
        /// <para>The data encapsulated by collection types is formatted in type-specific formats as well. 
        /// The only difference is bulk data are enclosed within a collection delimiter (e.g. '[' and ']')
        /// and collection elements are separated by a standard element delimiter.</para>
        /// <example>
        /// Console.Out.WriteLine(formatter.Format(new int[] {-12,123}));
        /// produces [-12, 123]
        /// </example>
        /// <example>
        /// String[] s = {"string 1","string 2","string 3"};
        /// produces ["string 1", "string 2", "string 3"]
        /// </example>
        /// <para>Any data type for which there is a TypeFormatter is represented using that formatter. 
        /// For other data types, the string returned by <see cref="O:System.Object.ToString"/> is used.</para>
        /// </summary>
        /// <param name="data">The data to be formatted.</param>
        /// <returns>The text representation of the data.</returns>
        public override String Format(Object data)
        {
            // A null argument at the top level gives an empty string, whereas the overload that
            // takes a StringBuilder writes NULL for it.
            if (data == null)
            {
                return BLANK_STRING;
            }

            // 128 is only the starting capacity; the builder grows as nested collections add text.
            StringBuilder sb = new StringBuilder(128);

            // All the work happens in the two-argument overload. This method only supplies a fresh
            // builder and returns its contents.
            this.Format(data, sb);

            return sb.ToString();
        }
        /// <summary>
        /// Formats the specified data.
        /// <para>The provided data is converted into a text representation. The supported 
        /// data formats include primitives, single objects and arbitrarily-deep collections including object graphs. 
        /// The specific data forms that are supported include primitives (i.e. <see cref="System.String" />, 
        /// <see cref="System.Boolean" />, <see cref="System.Char" />, <see cref="System.Byte" />, <see cref="System.SByte" />, <see cref="System.Decimal" />,
        /// <see cref="System.Double" />, <see cref="System.Single" />, <see cref="System.Int32" />, <see cref="System.UInt32" />, 
        /// <see cref="System.Int64" />, <see cref="System.UInt64" />, <see cref="System.Int16" />, <see cref="System.UInt16" />), 
        /// arrays of primitives, <see cref="System.DateTime"/> objects, <see cref="System.TimeSpan"/> objects, 
        /// <see cref="System.Array"/>, <see cref="System.Collections.IList"/>, <see cref="System.Collections.IDictionary"/> and 
        /// generic iterable classes.</para>
        /// <para>All primitives are displayed in their native format. Method <see cref="O:System.Object.ToString"/> is used to 
        /// format all primitives and all custom data formats. To modify the formating for primitive data types a 
        /// <see cref="AddTypeFormatter(System.Type, System.String)">Type-specific format</see> may be created.
        /// The specified format is used consistently and exclusively for the associated type. Specific formats exist for 
        /// <see cref="DataFormatter.BYTE">System.Byte</see>, <see cref="DataFormatter.SBYTE">System.SByte</see>,
        /// <see cref="DataFormatter.DOUBLE">System.Double</see>, <see cref="DataFormatter.SINGLE">System.Single</see>, 
        /// <see cref="DataFormatter.INT32">System.Int32</see>, <see cref="DataFormatter.UINT32">System.UInt32</see>, 
        /// <see cref="DataFormatter.INT64">System.Int64</see>, <see cref="DataFormatter.UINT64">System.UInt64</see>, 
        /// <see cref="DataFormatter.INT16">System.Int16</see>, <see cref="DataFormatter.UINT16">System.UInt16</see>, 
        /// <see cref="DataFormatter.DECIMAL">System.Decimal</see>, and <see cref="DataFormatter.DATE_TIME">System.DateTime</see>.
        /// </para>
        /// <para>The data encapsulated by collection types is formatted in type-specific formats as well. 
        /// The only difference is bulk data are enclosed within a collection delimiter (e.g. '[' and ']')
        /// and collection elements are separated by a standard element delimiter.</para>
        /// <example>
        /// Console.Out.WriteLine(formatter.Format(new int[] {-12,123}));
        /// produces [-12, 123]
        /// </example>
        /// <example>
        /// String[] s = {"string 1","string 2","string 3"};
        /// produces ["string 1", "string 2", "string 3"]
        /// </example>
        /// <para>Any data type for which there is a TypeFormatter is represented using that formatter. 
        /// For other data types, the string returned by <see cref="O:System.Object.ToString"/> is used.</para>
        /// </summary>
        /// <param name="data">The data to be formatted.</param>
        /// <param name="sb">The StringBuilder used for formatting.</param>
        public override void Format(Object data, StringBuilder sb)
        {
            if (data == null)
            {
                // A null argument writes the NULL marker, so the builder still gains a token; the
                // caller's builder is never left without output for a null.
                sb.Append(NULL_VALUE);
                return;
            }

            // Dispatch below compares exact runtime types. A boxed nullable arrives as its
            // underlying type, and an enum is not primitive, so it reaches the type-formatter
            // lookup or the ToString fallback near the end.
            Type type = data.GetType();

            // Strings must be handled before the IEnumerable branch, because String enumerates its
            // chars and would otherwise be written as a bracketed list of characters.
            if (type == STRING)
            {
                sb.Append(QUOTE_CHAR);
                sb.Append(EscapeString((String)data));
                sb.Append(QUOTE_CHAR);
                return;
            }

            // IsPrimitive is true for the built-in numeric types, Boolean and Char, so DateTime,
            // Decimal and TimeSpan are tested in the else branch.
            if (type.IsPrimitive)
            {
                if (type == BOOLEAN)
                {
                    // trueValue and falseValue are inherited text, so a boolean is written exactly
                    // as configured and without quotes.
                    sb.Append(((Boolean)data) ? this.trueValue : this.falseValue);
                    return;
                }
                else if (type == INT32)
                {
                    // integerFormat is shared by Int32, Int16, UInt16, UInt32, Byte and SByte. A
                    // value such as "D5" turns 42 of any of these types into 00042.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        // ToString(format) uses the current culture, so group and decimal
                        // separators follow the running thread's culture.
                        sb.Append(((Int32)data).ToString(format));
                    }
                    else
                    {
                        // With no format set, Append(Object) writes the value's default ToString
                        // text, for example -12 for an Int32.
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == INT64)
                {
                    // longFormat covers both Int64 and UInt64. It is separate from integerFormat,
                    // so the 32-bit and smaller types can be formatted differently from the 64-bit
                    // ones.
                    String format = this.longFormat;

                    if (format != null)
                    {
                        sb.Append(((Int64)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == SINGLE)
                {
                    // Single values use floatFormat and Double values use doubleFormat, so the two
                    // floating-point widths can be configured independently.
                    String format = this.floatFormat;

                    if (format != null)
                    {
                        sb.Append(((Single)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == DOUBLE)
                {
                    String format = this.doubleFormat;

                    if (format != null)
                    {
                        sb.Append(((Double)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == INT16)
                {
                    // Int16 shares integerFormat with Int32, so a format meant for Int32 also
                    // applies to short values.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((Int16)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == UINT16)
                {
                    // UInt16 also uses integerFormat; a format with a sign section behaves the
                    // same here because the value is never negative.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((UInt16)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == UINT32)
                {
                    // UInt32 uses integerFormat rather than longFormat, although its range exceeds
                    // that of Int32.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((UInt32)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == UINT64)
                {
                    // UInt64 shares longFormat with Int64.
                    String format = this.longFormat;

                    if (format != null)
                    {
                        sb.Append(((UInt64)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == BYTE)
                {
                    // Byte values use integerFormat, so a hexadecimal format such as "X2" turns
                    // 255 into FF.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((Byte)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == SBYTE)
                {
                    // SByte values also use integerFormat.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((SByte)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == CHAR)
                {
                    // A char is written in double quotes like a string, so the char 'a' and the
                    // string "a" both appear as "a".
                    sb.Append(QUOTE_CHAR);
                    // data.ToString() gives the one-character string, which is then escaped, so a
                    // quote char is written as \" inside the quotes.
                    sb.Append(EscapeString(data.ToString()));
                    sb.Append(QUOTE_CHAR);
                    return;
                }
            }
            else
            {
                if (type == DATE_TIME)
                {
                    // DateTime output is wrapped in apostrophes rather than double quotes, which
                    // is why it uses EscapeDateTime instead of EscapeString.
                    sb.Append(APOSTROPHE_CHAR);
                    String format = this.dateTimeFormat;

                    if (format != null)
                    {
                        // The default TIMESTAMP_FORMAT puts the separators in quoted literals, so
                        // they print as -, T, : and . whatever the culture's separators are, and
                        // zzz appends the UTC offset as +hh:mm or -hh:mm.
                        sb.Append(EscapeDateTime(((System.DateTime)data).ToString(format)));
                    }
                    else
                    {
                        // Table-based path, used only when dateTimeFormat is null. It writes the
                        // date and time separated by a space rather than the T of
                        // TIMESTAMP_FORMAT.
                        DateTime d = (DateTime)data;
                        Int32 year = d.Year;

                        // Years below the table length use the precomputed text. Any later year is
                        // appended as a plain number, so the lookup never reads past the end of
                        // the array.
                        if (year < yearStrings.Length)
                        {
                            sb.Append(yearStrings[year]).Append(HYPHEN_CHAR);
                        }
                        else
                        {
                            sb.Append(year).Append(HYPHEN_CHAR);
                        }

                        // Month and day are at most 31 and hour, minute and second at most 59, so
                        // a single table covers all five fields.
                        sb.Append(dateStrings[d.Month]).Append(HYPHEN_CHAR);
                        sb.Append(dateStrings[d.Day]).Append(SPACE_CHAR);
                        sb.Append(dateStrings[d.Hour]).Append(COLON_CHAR);
                        sb.Append(dateStrings[d.Minute]).Append(COLON_CHAR);
                        sb.Append(dateStrings[d.Second]).Append(PERIOD_CHAR);
                        // DateTime.Millisecond ranges from 0 to 999, which matches the index range
                        // the millisecond table must cover.
                        sb.Append(millisecondStrings[d.Millisecond]);
                        // The zone text comes from GetLocalTimeZone, which receives only the month
                        // and day, not the year or the time of day.
                        sb.Append(GetLocalTimeZone(d.Month, d.Day));
                    }
                    sb.Append(APOSTROPHE_CHAR);
                    return;
                }
                else if (type == DECIMAL)
                {
                    // Decimal is not a primitive type, so it is tested here. It has its own
                    // decimalFormat and is not formatted with doubleFormat.
                    String format = this.decimalFormat;

                    if (format != null)
                    {
                        sb.Append(((Decimal)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == TIMESPAN)
                {
                    // A TimeSpan is written as a duration in apostrophes. The components are
                    // signed, so a negative span writes negative numbers, and its negative
                    // milliseconds fail the test below, so no fraction is written for it.
                    sb.Append(APOSTROPHE_CHAR);
                    TimeSpan t = (TimeSpan)data;
                    sb.Append(P_CHAR);
                    // Days is the whole-day component, so 30 hours splits into 1 day and 6 hours
                    // and is written as 'P1DT6H0M0S'.
                    sb.Append(t.Days).Append(DT);
                    sb.Append(t.Hours).Append(H_CHAR);
                    sb.Append(t.Minutes).Append(M_CHAR);
                    sb.Append(t.Seconds);
                    // The fractional part is written only when the milliseconds are above zero.
                    // For example, 1 day, 2 hours, 3 minutes, 4 seconds and 50 milliseconds
                    // produce 'P1DT2H3M4.050S', and without the milliseconds the result is
                    // 'P1DT2H3M4S'.
                    if (t.Milliseconds > 0)
                    {
                        // Milliseconds is between 1 and 999 here, so it is a valid index into the
                        // millisecond table.
                        sb.Append(PERIOD_CHAR).Append(millisecondStrings[t.Milliseconds]);
                    }
                    sb.Append(S_CHAR);
                    sb.Append(APOSTROPHE_CHAR);
                    return;
                }
                else if (type.IsArray)
                {
                    // Arrays are tested before IDictionary and IEnumerable because every array is
                    // also an IEnumerable; this branch keeps the Rank handling and index access.
                    sb.Append(OPEN_BRACKET_CHAR);

                    Array a = (Array)data;
                    Object element;

                    // When sorting is on, the sorted copy from DataFormatter.Sort is written, not
                    // the array itself; when it is off, the elements are read with GetValue in
                    // index order, a multi-dimensional array from a flat copy in row order.
                    if (this.isListSortingEnabled)
                    {
                        // DataFormatter.Sort returns the elements as an Object array, which is
                        // written in its place.
                        Object[] list = DataFormatter.Sort(a);

                        // The first element is written without a separator and each later one is
                        // preceded by ", ", so new int[] {-12, 123} becomes [-12, 123] and an
                        // empty array becomes [].
                        if (list.Length > 0)
                        {
                            element = list[0];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                // Elements of a top-level collection start at depth 2, and each
                                // further nesting level in FormatElement adds one.
                                this.FormatElement(element, sb, 2);
                            }
                        }

                        for (Int32 index = 1; index < list.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = list[index];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }
                    }
                    else
                    {
                        if (a.Rank > 1)
                        {
                            // Flattening loses the shape: an int[2,2] holding {{1,2},{3,4}} is
                            // written as [1, 2, 3, 4]. The copy is needed because the
                            // GetValue(Int32) calls below work only on one-dimensional arrays.
                            a = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<Object>(a));
                        }
                        if (a.Length > 0)
                        {
                            element = a.GetValue(0);
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }

                        // Length after flattening is the total element count, so the loop visits
                        // every cell once.
                        for (Int32 index = 1; index < a.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = a.GetValue(index);
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }
                    }

                    sb.Append(CLOSE_BRACKET_CHAR);
                    return;
                }
                else if (data is IDictionary)
                {
                    // A dictionary becomes a bracketed list of parenthesised pairs, for example
                    // [("a", 1), ("b", 2)] for string keys mapped to integers.
                    sb.Append(OPEN_BRACKET_CHAR);

                    IDictionary d = (IDictionary)data;
                    Object key;
                    Object value;

                    if (this.isKeySortingEnabled)
                    {
                        // SortKeys returns only the keys, so each value is fetched afterwards with
                        // the dictionary indexer.
                        Object[] list = this.SortKeys(d);

                        if (list.Length > 0)
                        {
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = list[0];
                            // The value is read by key, so the key printed and the value printed
                            // always belong to the same entry.
                            value = d[key];
                            // Keys go through FormatElement like any element, so string keys
                            // appear in double quotes and numeric keys without them.
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, 2);
                            }
                            // The same separator is used inside a pair and between pairs; the
                            // parentheses are what group a key with its value.
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, 2);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }

                        for (Int32 index = 1; index < list.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = list[index];
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, 2);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, 2);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }
                    }
                    else
                    {
                        // Without key sorting, pairs appear in the order the dictionary's Keys
                        // collection yields them, and each value costs one indexer lookup.
                        IEnumerator enumerator = d.Keys.GetEnumerator();
                        // The first pair is written without a leading separator, and the while
                        // loop below prefixes every later pair with one.
                        if (enumerator.MoveNext())
                        {
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = enumerator.Current;
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, 2);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, 2);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }
                        // The enumerator continues from where the first MoveNext left it, so no
                        // key is written twice.
                        while (enumerator.MoveNext())
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = enumerator.Current;
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, 2);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, 2);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }
                    }
                    sb.Append(CLOSE_BRACKET_CHAR);
                    return;
                }
                else if (data is IEnumerable)
                {
                    // Reached by any other enumerable, such as List<T>, HashSet<T> or a sequence
                    // produced by an iterator. Dictionaries and arrays never get here because they
                    // are tested above.
                    sb.Append(OPEN_BRACKET_CHAR);

                    Object element;

                    if (this.isListSortingEnabled)
                    {
                        // Sort receives the whole sequence and returns it as an Object array, so
                        // the output follows the sorted order rather than the enumeration order.
                        Object[] a = DataFormatter.Sort((IEnumerable)data);

                        if (a.Length > 0)
                        {
                            element = a[0];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }

                        for (Int32 index = 1; index < a.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = a[index];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }
                    }
                    else
                    {
                        // Without sorting, the sequence is enumerated exactly once, so a lazily
                        // produced sequence is consumed by this call.
                        IEnumerator enumerator = ((IEnumerable)data).GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            element = enumerator.Current;
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }
                        // Each later element is preceded by ", ", matching the array and
                        // dictionary output.
                        while (enumerator.MoveNext())
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = enumerator.Current;
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, 2);
                            }
                        }
                    }
                    sb.Append(CLOSE_BRACKET_CHAR);
                    return;
                }

                // Type formatters are looked up only after all the built-in cases, so one
                // registered for a primitive, string, DateTime, Decimal, TimeSpan, array or
                // collection type is never reached by this method.
                TypeFormatter tf = this.GetTypeFormatter(type);

                if (tf != null)
                {
                    // A pass-through formatter's text is appended raw, with no quotes and no
                    // escaping, so that formatter controls the exact output.
                    if (tf.IsPassThroughRequested)
                    {
                        sb.Append(tf.Format(data));
                        return;
                    }
                    sb.Append(QUOTE_CHAR);
                    // Otherwise the formatter's text is escaped and quoted like a string, so
                    // embedded quotes or line feeds cannot break the surrounding output.
                    sb.Append(EscapeString(tf.Format(data)));
                    sb.Append(QUOTE_CHAR);
                    return;
                }

                // Not a primitive, not a known collection and not a specially-formatted type
                // so it must be an object

                sb.Append(QUOTE_CHAR);
                // The fallback relies on ToString: an enum writes its member name and a class that
                // does not override ToString writes its full type name, both in double quotes.
                sb.Append(EscapeString(data.ToString()));
                sb.Append(QUOTE_CHAR);
            }
        }
        /// <summary>
        /// Formats the element.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sb">The sb.</param>
        /// <param name="depth">The depth.</param>
        private void FormatElement(Object data, StringBuilder sb, int depth)
        {
            // The depth check comes first, so an element past the limit is written as ... whatever
            // its type. If MaximumDepth were 2, the int[][] {{1,2}} would be written as [[...,
            // ...]], because the inner elements reach depth 3.
            if (depth > this.MaximumDepth)
            {
                sb.Append(ELLIPSIS);
                return;
            }

            if (data == null)
            {
                // Every caller in this class writes NULL itself before calling, so this check only
                // guards direct calls with a null.
                sb.Append(NULL_VALUE);
                return;
            }

            // From here the dispatch mirrors Format(Object, StringBuilder) branch for branch; a
            // change made to one must also be made to the other, or top-level and nested values
            // will be formatted differently.
            Type type = data.GetType();

            // Strings come before the IEnumerable test here for the same reason as in Format:
            // otherwise a string would be written as a list of characters.
            if (type == STRING)
            {
                sb.Append(QUOTE_CHAR);
                sb.Append(EscapeString((String)data));
                sb.Append(QUOTE_CHAR);
                return;
            }

            if (type.IsPrimitive)
            {
                if (type == BOOLEAN)
                {
                    sb.Append(((Boolean)data) ? this.trueValue : this.falseValue);
                    return;
                }
                else if (type == INT32)
                {
                    // Scalar branches do not use depth, so a primitive is written in full at any
                    // level up to the limit.
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((Int32)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == INT64)
                {
                    String format = this.longFormat;

                    if (format != null)
                    {
                        sb.Append(((Int64)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == SINGLE)
                {
                    String format = this.floatFormat;

                    if (format != null)
                    {
                        sb.Append(((Single)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == DOUBLE)
                {
                    String format = this.doubleFormat;

                    if (format != null)
                    {
                        sb.Append(((Double)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == INT16)
                {
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((Int16)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == UINT16)
                {
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((UInt16)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == UINT32)
                {
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((UInt32)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == UINT64)
                {
                    String format = this.longFormat;

                    if (format != null)
                    {
                        sb.Append(((UInt64)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == BYTE)
                {
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((Byte)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == SBYTE)
                {
                    String format = this.integerFormat;

                    if (format != null)
                    {
                        sb.Append(((SByte)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == CHAR)
                {
                    sb.Append(QUOTE_CHAR);
                    sb.Append(EscapeString(data.ToString()));
                    sb.Append(QUOTE_CHAR);
                    return;
                }
            }
            else
            {
                if (type == DATE_TIME)
                {
                    sb.Append(APOSTROPHE_CHAR);
                    String format = this.dateTimeFormat;

                    if (format != null)
                    {
                        // Nested dates use the same dateTimeFormat and apostrophe escaping as
                        // top-level ones.
                        sb.Append(EscapeDateTime(((System.DateTime)data).ToString(format)));
                    }
                    else
                    {
                        // Same table-based path as in Format, and it has the same table-length
                        // requirements.
                        DateTime d = (DateTime)data;
                        Int32 year = d.Year;

                        if (year < yearStrings.Length)
                        {
                            sb.Append(yearStrings[year]).Append(HYPHEN_CHAR);
                        }
                        else
                        {
                            sb.Append(year).Append(HYPHEN_CHAR);
                        }

                        sb.Append(dateStrings[d.Month]).Append(HYPHEN_CHAR);
                        sb.Append(dateStrings[d.Day]).Append(SPACE_CHAR);
                        sb.Append(dateStrings[d.Hour]).Append(COLON_CHAR);
                        sb.Append(dateStrings[d.Minute]).Append(COLON_CHAR);
                        sb.Append(dateStrings[d.Second]).Append(PERIOD_CHAR);
                        sb.Append(millisecondStrings[d.Millisecond]);
                        sb.Append(GetLocalTimeZone(d.Month, d.Day));
                    }
                    sb.Append(APOSTROPHE_CHAR);
                    return;
                }
                else if (type == DECIMAL)
                {
                    String format = this.decimalFormat;

                    if (format != null)
                    {
                        sb.Append(((Decimal)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data);
                    }
                    return;
                }
                else if (type == TIMESPAN)
                {
                    // Same duration layout as in Format, including the rule that the fractional
                    // part is written only for milliseconds above zero.
                    sb.Append(APOSTROPHE_CHAR);
                    TimeSpan t = (TimeSpan)data;
                    sb.Append(P_CHAR);
                    sb.Append(t.Days).Append(DT);
                    sb.Append(t.Hours).Append(H_CHAR);
                    sb.Append(t.Minutes).Append(M_CHAR);
                    sb.Append(t.Seconds);
                    if (t.Milliseconds > 0)
                    {
                        sb.Append(PERIOD_CHAR).Append(millisecondStrings[t.Milliseconds]);
                    }
                    sb.Append(S_CHAR);
                    sb.Append(APOSTROPHE_CHAR);
                    return;
                }
                else if (type.IsArray)
                {
                    sb.Append(OPEN_BRACKET_CHAR);

                    Array a = (Array)data;
                    Object element;
                    // Only collection branches increase the depth, so MaximumDepth limits nesting
                    // of collections, not how many elements are written at one level.
                    Int32 nextDepth = depth + 1;

                    if (this.isListSortingEnabled)
                    {
                        // Sorting applies at every nesting level, not just to the outermost array.
                        Object[] list = DataFormatter.Sort(a);

                        if (list.Length > 0)
                        {
                            element = list[0];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }

                        for (Int32 index = 1; index < list.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = list[index];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }
                    }
                    else
                    {
                        if (a.Rank > 1)
                        {
                            // Nested multi-dimensional arrays are flattened in the same way as
                            // top-level ones.
                            a = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<Object>(a));
                        }
                        if (a.Length > 0)
                        {
                            element = a.GetValue(0);
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }

                        for (Int32 index = 1; index < a.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = a.GetValue(index);
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }
                    }
                    sb.Append(CLOSE_BRACKET_CHAR);
                    return;
                }
                else if (data is IDictionary)
                {
                    sb.Append(OPEN_BRACKET_CHAR);

                    IDictionary d = (IDictionary)data;
                    Object key;
                    Object value;
                    // Keys and values are both written one level deeper than the dictionary that
                    // holds them.
                    Int32 nextDepth = depth + 1;

                    if (this.isKeySortingEnabled)
                    {
                        // Key sorting applies to nested dictionaries too, so output order stays
                        // stable at every level when it is enabled.
                        Object[] list = this.SortKeys(d);

                        if (list.Length > 0)
                        {
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = list[0];
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, nextDepth);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, nextDepth);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }

                        for (Int32 index = 1; index < list.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = list[index];
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, nextDepth);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, nextDepth);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }
                    }
                    else
                    {
                        IEnumerator enumerator = d.Keys.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = enumerator.Current;
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, nextDepth);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, nextDepth);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }
                        while (enumerator.MoveNext())
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            sb.Append(OPEN_PARENTHESIS_CHAR);
                            key = enumerator.Current;
                            value = d[key];
                            if (key == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(key, sb, nextDepth);
                            }
                            sb.Append(ELEMENT_SEPARATOR);
                            if (value == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(value, sb, nextDepth);
                            }
                            sb.Append(CLOSE_PARENTHESIS_CHAR);
                        }
                    }
                    sb.Append(CLOSE_BRACKET_CHAR);
                    return;
                }
                else if (data is IEnumerable)
                {
                    sb.Append(OPEN_BRACKET_CHAR);

                    Object element;
                    // Nested enumerables pass the deeper level to their own elements, so the
                    // ellipsis appears inside the brackets rather than replacing them.
                    Int32 nextDepth = depth + 1;

                    if (this.isListSortingEnabled)
                    {
                        // A nested sequence is handed to Sort in the same way as a top-level one.
                        Object[] a = DataFormatter.Sort((IEnumerable)data);

                        if (a.Length > 0)
                        {
                            element = a[0];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }

                        for (Int32 index = 1; index < a.Length; index++)
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = a[index];
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }
                    }
                    else
                    {
                        // A nested lazy sequence is enumerated once, during this call.
                        IEnumerator enumerator = ((IEnumerable)data).GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            element = enumerator.Current;
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }
                        while (enumerator.MoveNext())
                        {
                            sb.Append(ELEMENT_SEPARATOR);
                            element = enumerator.Current;
                            if (element == null)
                            {
                                sb.Append(NULL_VALUE);
                            }
                            else
                            {
                                this.FormatElement(element, sb, nextDepth);
                            }
                        }
                    }
                    sb.Append(CLOSE_BRACKET_CHAR);
                    return;
                }

                // Nested objects of a registered type use the same pass-through or quoted handling
                // as top-level ones.
                TypeFormatter tf = this.GetTypeFormatter(type);

                if (tf != null)
                {
                    if (tf.IsPassThroughRequested)
                    {
                        sb.Append(tf.Format(data));
                        return;
                    }
                    sb.Append(QUOTE_CHAR);
                    sb.Append(EscapeString(tf.Format(data)));
                    sb.Append(QUOTE_CHAR);
                    return;
                }

                // Not a primitive, not a known collection and not a specially-formatted type
                // so it must be an object

                sb.Append(QUOTE_CHAR);
                // The nested fallback also quotes the ToString text, so objects look the same
                // inside and outside collections.
                sb.Append(EscapeString(data.ToString()));
                sb.Append(QUOTE_CHAR);
            }
        }
        /// <summary>
        /// Escapes text destined for double quotes. Backslashes are doubled first, then quotes and
        /// line feeds are escaped; for the input C:\a" the result is C:\\a\". Reversing the order
        /// would double the backslash that the quote escape adds.
        /// </summary>
        private static String EscapeString(String s)
        {
            // Each Replace runs only when IndexOf finds the character, so text with nothing to
            // escape skips the replacement calls.
            if (s.IndexOf(BACKSLASH_CHAR) >= 0)
            {
                s = s.Replace(BACKSLASH, BACKSLASH_ESCAPE);
            }
            // After this step every double quote in the text is preceded by a backslash.
            if (s.IndexOf(QUOTE_CHAR) >= 0)
            {
                s = s.Replace(QUOTE, QUOTE_ESCAPE);
            }
            // A line feed becomes the two characters backslash and n, keeping each formatted value
            // on one line.
            if (s.IndexOf(NEW_LINE_CHAR) >= 0)
            {
                s = s.Replace(NEW_LINE_VALUE, NEW_LINE_ESCAPE);
            }
            return s;
        }
        /// <summary>
        /// Like EscapeString but for text wrapped in apostrophes: backslashes are doubled first,
        /// then apostrophes are escaped and line feeds replaced, while double quotes are left
        /// alone.
        /// </summary>
        private static String EscapeDateTime(String s)
        {
            if (s.IndexOf(BACKSLASH_CHAR) >= 0)
            {
                s = s.Replace(BACKSLASH, BACKSLASH_ESCAPE);
            }
            // An apostrophe can reach this point only from a custom dateTimeFormat that writes one
            // literally.
            if (s.IndexOf(APOSTROPHE_CHAR) >= 0)
            {
                s = s.Replace(APOSTROPHE, APOSTROPHE_ESCAPE);
            }
            if (s.IndexOf(NEW_LINE_CHAR) >= 0)
            {
                // A line feed can reach this point only from a custom dateTimeFormat that writes
                // one literally.
                s = s.Replace(NEW_LINE_VALUE, NEW_LINE_ESCAPE);
            }
            return s;
        }
    }
}
