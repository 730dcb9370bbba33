/*
 * Serializes a tree of CsFoamDataUnit members into Lua source of the form config = { ... } and
 * gives that text as code page 1250 bytes. SaveFoamAsLua walks a unit's members with
 * getFirstElement and getNextElement. It writes each member as a key prefixed by its type, turns
 * entries with other than one member into 1-based Lua arrays, and recurses into sub-units at a
 * deeper level. Every write goes through Flush into one static StringBuilder that only the level-0
 * call creates, so nested calls append to the same text. Call SaveFoamAsLua with level 0 first,
 * then luaBytes to read the result.
 */
using foam_cswrapper;
using System;
using System.Globalization;
using System.Text;
using System.Web.Script.Serialization;

namespace ZendaBex
{
    /// <summary>
    /// Holds no instance fields; every instance shares the static builder, so one conversion's
    /// SaveFoamAsLua and luaBytes calls have to finish before another conversion starts.
    /// </summary>
    class Cfg2Lua
    {
        /// <summary>
        /// Created only by a level-0 SaveFoamAsLua call, which replaces any earlier text; it is
        /// null before the first such call, so luaBytes depends on a prior top-level save.
        /// </summary>
        private static StringBuilder luaStringBuilder;

        /// <summary>
        /// Backslashes are doubled first; doing it after the quote replacements would also double
        /// the backslashes those add. Example: a"b\c becomes a\"b\\c. Line breaks become \n and \r.
        /// </summary>
        private static string EscapeCharacters(string s0)
        {
            // Only backslash, both quote kinds, LF and CR are escaped; tabs and other control
            // characters pass through unchanged.
            return s0.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// All output goes through string.Format, so literal braces in format strings are written
        /// doubled, as "{{" for "{", even when no arguments are passed. Numbers are written in the
        /// invariant culture, so a fraction always has a '.'.
        /// </summary>
        static private void Flush(string format, params object[] args)
        {
            // Nothing leaves memory here; the text stays in the builder until luaBytes encodes it.
            luaStringBuilder.Append(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Encodes the whole builder text, including the closing brace written at the end of a
        /// level-0 save, as Windows code page 1250.
        /// </summary>
        public byte[] luaBytes()
        {
            // Code page 1250 is not among the encodings that .NET Core and later provide by
            // default; registering CodePagesEncodingProvider makes GetEncoding(1250) available
            // there.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Characters that code page 1250 cannot represent are substituted by the encoding's
            // default fallback instead of raising an error.
            return Encoding.GetEncoding(1250).GetBytes(luaStringBuilder.ToString());
        }

        /// <summary>
        /// Writes the members of hData indented iLevel+1 tabs. It returns 0, returns -1 when hData
        /// is null, or returns the first nonzero result of a nested call, which stops the walk.
        /// Level 0 also writes the opening config = { and the final closing brace. Deeper levels
        /// write only the members, and their caller wraps them in braces.
        /// </summary>
        public int SaveFoamAsLua(CsFoamDataUnit hData, int iLevel)
        {
            bool first = true;
            FOAM_DATA_TYPE subtype;
            string subname = "";
            // Enumeration cursor filled by getFirstElement and advanced by getNextElement; it is
            // passed by ref to both so each step continues from the last.
            IntPtr hEnum = (IntPtr)0;
            int numMembers = 0;
            int i, j;
            // Passed by ref to every getter, but its value is only tested after recursive calls,
            // where it holds the nested call's return value.
            int iRes = 0;
            bool bData;
            char cData;
            byte uData;
            short sData;
            ushort usData;
            // Holds FD_LONG values as a C# long, the same 64-bit type as iData64.
            long iData;
            ulong uiData;
            long iData64;
            ulong uiData64;
            float fData;
            double dData;

            // A null unit writes nothing; at level 0 this return comes before the builder is
            // reset, so text from an earlier conversion stays in place.
            if (hData == null)
                return -1;

            if (iLevel == 0)
            {
                // Preallocates one million characters; the builder still grows past that if the
                // output is longer.
                luaStringBuilder = new StringBuilder("", 1000000);
                Flush("config = {{\n");
            }

            // subname receives each member's name through ref; the loop ends when the type comes
            // back as FD_NOT_DEFINED, so a unit without members writes no entries.
            subtype = hData.getFirstElement(ref subname, ref hEnum);
            while (subtype != FOAM_DATA_TYPE.FD_NOT_DEFINED)
            {
                // The separator goes before every member except the first, so the last entry has
                // no trailing comma.
                if (!first)
                {
                    Flush(",\n");
                }

                // A member at level n is indented n+1 tabs, so members of the top-level config
                // table get one tab.
                for (i = 0; i <= iLevel; i++)
                    Flush("\t");


                // Only a count of exactly 1 is written as a scalar; any other count, including 0,
                // becomes a table, and 0 gives an empty one such as short_x = {\n\t}.
                numMembers = hData.getMemberCount(subname);
                switch (subtype)
                {
                    // Booleans become the Lua literals true and false, not numbers.
                    case FOAM_DATA_TYPE.FD_BOOL:
                        {
                            if (numMembers == 1)
                            {
                                bData = hData.getBool(subname, false , ref iRes);
                                Flush("bool_{0} = {1}", subname, bData ? "true" : "false");
                            }
                            else
                            {
                                // Worked example at level 0 with three values: bool_on =
                                // {\n\t\t[1] = true,\n\t\t[2] = false,\n\t\t[3] = true\n\t}. The
                                // key line has one tab, the elements two, and the closing brace
                                // one again.
                                Flush("bool_{0} = {{", subname);
                                // Raised only for the element lines and lowered before the closing
                                // brace; this balance matters because the iLevel == 0 test after
                                // the loop decides whether the final brace is written.
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    bData = hData.getBool(subname, false, ref iRes,  j);
                                    // j + 1 because Lua arrays start at index 1, while the
                                    // getter's index j starts at 0.
                                    Flush("[{0}] = {1}", j + 1, bData ? "true" : "false");
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // A single character is escaped like a string and put in double quotes, so a
                    // double-quote character is written as a backslash and a quote inside the
                    // quotes.
                    case FOAM_DATA_TYPE.FD_CHAR:
                        {
                            if (numMembers == 1)
                            {
                                cData = hData.getChar(subname, ' ', ref iRes);
                                Flush("char_{0} = \"{1}\"", subname, EscapeCharacters(cData.ToString()));
                            }
                            else
                            {
                                Flush("char_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    cData = hData.getChar(subname, ' ', ref iRes, j);
                                    Flush("[{0}] = \"{1}\"", j + 1, EscapeCharacters(cData.ToString()));
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    case FOAM_DATA_TYPE.FD_UCHAR:
                        {
                            if (numMembers == 1)
                            {
                                // Written as its decimal value in quotes: 65 becomes uchar_x = "65".
                                uData = hData.getUChar(subname, 0, ref iRes);
                                Flush("uchar_{0} = \"{1}\"", subname, uData);
                            }
                            else
                            {
                                Flush("uchar_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    uData = hData.getUChar(subname, 0, ref iRes, j);
                                    // Array elements keep the same quoted decimal form, e.g. [2] =
                                    // "200".
                                    Flush("[{0}] = \"{1}\"", j + 1, uData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Short values are written as bare decimal numbers, e.g. short_gain = -3, with
                    // no quotes.
                    case FOAM_DATA_TYPE.FD_SHORT:
                        {
                            if (numMembers == 1)
                            {
                                sData = hData.getShort(subname, 0, ref iRes);
                                Flush("short_{0} = {1}", subname, sData);
                            }
                            else
                            {
                                Flush("short_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    sData = hData.getShort(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, sData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Same layout as shorts; values up to 65535 are written as bare decimals.
                    case FOAM_DATA_TYPE.FD_USHORT:
                        {
                            if (numMembers == 1)
                            {
                                usData = hData.getUShort(subname, 0, ref iRes);
                                Flush("ushort_{0} = {1}", subname, usData);
                            }
                            else
                            {
                                Flush("ushort_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    usData = hData.getUShort(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, usData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    case FOAM_DATA_TYPE.FD_LONG:
                        {
                            if (numMembers == 1)
                            {
                                iData = hData.getLong(subname, 0, ref iRes);
                                Flush("long_{0} = {1}", subname, iData);
                            }
                            else
                            {
                                // Here iLevel is raised before the key is written, unlike the
                                // cases above; Flush ignores iLevel, so the output is the same.
                                iLevel++;
                                Flush("long_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    iData = hData.getLong(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, iData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    case FOAM_DATA_TYPE.FD_ULONG:
                        {
                            if (numMembers == 1)
                            {
                                // ulong values can exceed the signed 64-bit range and are still
                                // written as plain decimal digits, e.g. 18446744073709551615.
                                uiData = hData.getULong(subname, 0, ref iRes);
                                Flush("ulong_{0} = {1}", subname, uiData);
                            }
                            else
                            {
                                iLevel++;
                                Flush("ulong_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    uiData = hData.getULong(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, uiData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // The 64-bit members use the prefixes Int64_ and UInt64_, which are
                    // capitalized unlike the other type prefixes.
                    case FOAM_DATA_TYPE.FD_LONGLONG:
                        {
                            if (numMembers == 1)
                            {
                                iData64 = hData.getLongLong(subname, 0, ref iRes);
                                Flush("Int64_{0} = {1}", subname, iData64);
                            }
                            else
                            {
                                iLevel++;
                                Flush("Int64_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    iData64 = hData.getLongLong(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, iData64);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    case FOAM_DATA_TYPE.FD_ULONGLONG:
                        {
                            if (numMembers == 1)
                            {
                                uiData64 = hData.getULongLong(subname, 0, ref iRes);
                                Flush("UInt64_{0} = {1}", subname, uiData64);
                            }
                            else
                            {
                                iLevel++;
                                Flush("UInt64_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    uiData64 = hData.getULongLong(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, uiData64);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    case FOAM_DATA_TYPE.FD_FLOAT:
                        {
                            if (numMembers == 1)
                            {
                                fData = hData.getFloat(subname, 0, ref iRes);
                                // Written with float's default format rather than a fixed number
                                // of decimals, so 0.5 appears as 0.5 and 2 as 2.
                                Flush("float_{0} = {1}", subname, fData);
                            }
                            else
                            {
                                iLevel++;
                                Flush("float_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    fData = hData.getFloat(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, fData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }

                            break;
                        }

                    // Same layout as floats; whole values such as 3.0 come out as 3, which Lua
                    // still reads as a number.
                    case FOAM_DATA_TYPE.FD_DOUBLE:
                        {
                            if (numMembers == 1)
                            {
                                dData = hData.getDouble(subname, 0, ref iRes);
                                Flush("double_{0} = {1}", subname, dData);
                            }
                            else
                            {
                                iLevel++;
                                Flush("double_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    dData = hData.getDouble(subname, 0, ref iRes, j);
                                    Flush("[{0}] = {1}", j + 1, dData);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Strings are escaped before they are quoted so each value stays inside one
                    // Lua string literal, e.g. a\b becomes "a\\b".
                    case FOAM_DATA_TYPE.FD_STRING:
                        {
                            if (numMembers == 1)
                            {
                                var myString = EscapeCharacters(hData.getString(subname, "", ref iRes));
                                Flush("string_{0} = \"{1}\"", subname, myString);
                            }
                            else
                            {

                                iLevel++;
                                Flush("string_{0} = {{", subname);
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    var myString = EscapeCharacters(hData.getString(subname, "", ref iRes, j));
                                    Flush("[{0}] = \"{1}\"", j + 1, myString);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }

                            break;
                        }

                    // File members are not converted. A Lua comment line naming the type is
                    // written, the line is re-indented, and the key or every array slot is set to
                    // nil, so the element count still shows in the text although Lua stores nil
                    // slots as absent.
                    case FOAM_DATA_TYPE.FD_FILE:
                        {
                            if (numMembers == 1)
                            {
                                // The comment line comes after any separator already written,
                                // which Lua accepts, so the comma still precedes the key on the
                                // next line.
                                Flush("-- unsupported type: 'file'\n");
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("file_{0} = nil", subname);
                            }
                            else
                            {
                                Flush("-- unsupported type: 'file'\n");
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("file_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    Flush("[{0}] = nil", j + 1);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Both sub-unit kinds take this path; whether one table or an array of tables
                    // is written depends only on the member count, not on which of the two types
                    // was reported.
                    case FOAM_DATA_TYPE.FD_FOAM_UNIT:
                    case FOAM_DATA_TYPE.FD_FOAM_UNIT_ARRAY:
                        {
                            if (numMembers == 1)
                            {
                                // A fresh unit per sub-unit, which getSubUnit fills through ref
                                // for index 0.
                                CsFoamDataUnit hSubUnit = new CsFoamDataUnit();
                                if (!hData.getSubUnit(subname, 0, ref hSubUnit))
                                {
                                    // When getSubUnit returns false, the member is written as nil
                                    // instead of a table and the walk goes on.
                                    Flush("struct_{0} = nil", subname);
                                }
                                else
                                {
                                    Flush("struct_{0} = {{\n", subname);
                                    // The nested call appends to the same static builder. Its
                                    // level is not 0, so it writes no header or footer, and its
                                    // own first flag starts the separators afresh. Example at
                                    // level 0: \tstruct_net = {\n\t\tstring_name = "a"\n\t}.
                                    iRes = SaveFoamAsLua(hSubUnit, iLevel + 1);
                                    // A nonzero result ends this call at once too, so it reaches
                                    // the top-level call with the text as written so far.
                                    if (iRes != 0)
                                        return iRes;

                                    Flush("\n");
                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    Flush("}}");
                                }
                            }
                            else
                            {
                                // Each element becomes its own table, [1] = { ... }, and a nested
                                // call writes that element's members one level deeper than the [n]
                                // line.
                                Flush("struct_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {

                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    CsFoamDataUnit hSubUnit = new CsFoamDataUnit();
                                    if (!hData.getSubUnit(subname, j,  ref hSubUnit))
                                    {
                                        Flush("[{0}] = nil", j + 1);
                                    }
                                    else
                                    {
                                        Flush("[{0}] = {{\n", j + 1);
                                        // iLevel is already raised here, so an element's members
                                        // get iLevel+2 tabs counted from this call's original
                                        // level.
                                        iRes = SaveFoamAsLua(hSubUnit, iLevel + 1);
                                        if (iRes != 0)
                                            return iRes;

                                        Flush("\n");
                                        for (i = 0; i <= iLevel; i++)
                                            Flush("\t");

                                        Flush("}}");
                                    }
                                };
                                // The newline is written before the level is lowered, the reverse
                                // of the other cases; Flush ignores iLevel, so the output is
                                // unchanged.
                                Flush("\n");
                                iLevel--;
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Handled like file members: a comment line naming the type, then nil for the
                    // key or for each array slot.
                    case FOAM_DATA_TYPE.FD_BIN:
                        {
                            if (numMembers == 1)
                            {
                                Flush("-- unsupported type: 'bin'\n");
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("bin_{0} = nil", subname);
                            }
                            else
                            {
                                Flush("-- unsupported type: 'bin'\n");
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("bin_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    Flush("[{0}] = nil", j + 1);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Handled like file members, with the prefix and comment spelled scrypt as in
                    // the code.
                    case FOAM_DATA_TYPE.FD_SCRIPT:
                        {
                            if (numMembers == 1)
                            {
                                Flush("-- unsupported type: 'scrypt'\n");
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("scrypt_{0} = nil", subname);
                            }
                            else
                            {
                                Flush("-- unsupported type: 'scrypt'\n");
                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("scrypt_{0} = {{", subname);
                                iLevel++;
                                for (j = 0; j < numMembers; j++)
                                {
                                    if (j == 0)
                                        Flush("\n");
                                    else
                                        Flush(",\n");

                                    for (i = 0; i <= iLevel; i++)
                                        Flush("\t");

                                    Flush("[{0}] = nil", j + 1);
                                };
                                iLevel--;
                                Flush("\n");

                                for (i = 0; i <= iLevel; i++)
                                    Flush("\t");

                                Flush("}}");
                            }
                            break;
                        }

                    // Any other kind is written like the unsupported ones, so the separator
                    // already written is followed by a key.
                    default:
                        // string.Format writes subtype by its enum name, or by its number when the
                        // value has no name.
                        Flush("-- unsupported type: '{0}'\n", subtype);
                        for (i = 0; i <= iLevel; i++)
                            Flush("\t");

                        Flush("unsupported_{0} = nil", subname);
                        break;
                }

                // Set after every member, so every later member is preceded by ",\n".
                first = false;
                // Moves the cursor in hEnum to the next member and overwrites subname with that
                // member's name.
                subtype = hData.getNextElement(ref subname, ref hEnum);
            }

            // Only the outermost call closes config; the paired ++ and -- in the array cases leave
            // iLevel at the value passed in, so this test sees 0 only at the top.
            if (iLevel == 0)
            {
                // Top-level output therefore ends with a newline, the closing brace and a blank
                // line.
                Flush("\n}}\n\n");
            }

            // A result of 0 also covers members written as nil, because unsupported types and
            // failed getSubUnit calls do not change the result.
            return 0;
        }
    }

}
