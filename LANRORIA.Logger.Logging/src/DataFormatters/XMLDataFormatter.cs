/*
 * Renders an arbitrary object graph as XML text appended to a StringBuilder, wrapping each value
 * in an element whose type attribute names its kind. Both Format overloads enter the recursive
 * FormatData at depth 1 with the data tags. Arrays, dictionaries and other enumerables recurse
 * with value, key and entry tags only while the depth stays below MaximumDepth. Initialize
 * precomputes the tag strings and indentation from the stored XMLFormatOptions, and every call
 * shares them, so they change only when the options setter rebuilds them. Scalar text goes through
 * Escape, while XML nodes and pass-through type formatter output are written as they are.
 */
using System.Text;
using LANRORIA.Logger.Logging.Common;
using LANRORIA.Logger.Logging.Xml;
using System.Xml;
using System.Collections;
using System.IO;
using System;

namespace LANRORIA.Logger.Logging.DataFormatters
{
	/// <summary>A DataFormatter which allows you to format an object graph into an xml representation.
	/// This formatter will not format objects beyond a certain depth, this is so that if you are trying 
	/// to format a complex object the output will not become so great as to make the log file incomprehensible.
	/// </summary>
	public sealed class XMLDataFormatter : DataFormatter
	{
		/// <summary>
		/// Rejects a null options object, stores the result of options.Copy(), and builds every tag
		/// string before any formatting can take place.
		/// </summary>
		public XMLDataFormatter(LANRORIA.Logger.Logging.Xml.XMLFormatOptions options)
		{
			if (options == null)
				throw new ArgumentNullException();

			xmlFormatOptions = options.Copy();
			// DateTime values default to an ISO 8601 style timestamp: four-digit year, month and
			// day, a literal T, hours, minutes and seconds, a three-digit fraction and the zzz
			// offset such as +02:00.
			dateTimeFormat = TIMESTAMP_FORMAT;

			Initialize();
		}

		/// <summary>
		/// Behaves like the other constructor but starts from a new default options object.
		/// </summary>
		public XMLDataFormatter()
		{
			xmlFormatOptions = new LANRORIA.Logger.Logging.Xml.XMLFormatOptions();
			dateTimeFormat = TIMESTAMP_FORMAT;

			Initialize();
		}

		/// <summary>
		/// Precomputes every tag fragment once, so FormatData only concatenates. Start tags for
		/// data, key and value end in a space because the type attribute follows. The entry tag
		/// takes no attribute and is closed here. The setter already holds the same monitor when it
		/// calls this, which works because C# locks are re-entrant.
		/// </summary>
		private void Initialize()
		{
			lock(monitor)
			{
				LANRORIA.Logger.Logging.Xml.XMLFormatOptions opts = xmlFormatOptions;

				// Indentation
				indentation = BLANK_STRING.PadLeft(opts.IndentationWidth);
				newLineIndentation = NEW_LINE + indentation;

				// Data
				string dataTagName = opts.GetFormattedElementName(dataElementName);
				dataStartTag = LESS_THAN + dataTagName + SPACE;
				dataEndTag = LESS_THAN + "/" + dataTagName + GREATER_THAN;
	
				// Entry
				string entryTagName = opts.GetFormattedElementName(entryElementName);
				entryStartTag = LESS_THAN + entryTagName + GREATER_THAN;
				entryEndTag = LESS_THAN + "/" + entryTagName + GREATER_THAN;

				// Key
				string keyTagName = opts.GetFormattedElementName(keyElementName);
				keyStartTag = LESS_THAN + keyTagName + SPACE;
				keyEndTag = LESS_THAN + "/" + keyTagName + GREATER_THAN;

				// Value
				string valueTagName = opts.GetFormattedElementName(valueElementName);
				valueStartTag = LESS_THAN + valueTagName + SPACE;
				valueEndTag = LESS_THAN + "/" + valueTagName + GREATER_THAN;

				// typeAttribute ends with an open quote, and FormatData completes it with a
				// descriptor and START_TAG_END. If the options return the names unchanged, a
				// string becomes <data objType="string">text</data>.
				typeAttribute = opts.GetFormattedAttributeName(typeAttributeName)+"=\"";
			}
		}

		/// <summary>
		/// This property is write-only. It replaces the options and rebuilds all tags inside the
		/// lock, so the swap and the rebuild happen as one step for other lock holders.
		/// </summary>
		public LANRORIA.Logger.Logging.Xml.XMLFormatOptions XMLFormatOptions
		{
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				lock(monitor)
				{
					xmlFormatOptions = value.Copy();
					Initialize();
				}
			}
		}

		/// <summary>
		/// The 128 is only an initial capacity for the builder.
		/// </summary>
		public override string Format(object o)
		{
			StringBuilder sb = new StringBuilder(128);
			Format(o, sb);
			return sb.ToString();
		}

		/// <summary>
		/// Top-level values start the recursion at depth 1 and are wrapped in the data element.
		/// </summary>
		public override void Format(object o, StringBuilder sb)
		{
			FormatData(o, sb, 1, dataStartTag, dataEndTag);
		}

		/// <summary>
		/// Writes one value and, for containers, its children. With indentation on, each element
		/// starts on a new line with depth indentation units: newLineIndentation supplies one and
		/// the loop adds depth-1, so depth 3 gives three. Branch order matters. Strings are tested
		/// before IEnumerable so they are not split into chars, XmlDocument comes before its base
		/// XmlNode, and arrays and IDictionary come before the general IEnumerable case.
		/// </summary>
		private void FormatData(object data, StringBuilder sb, int depth, string startTag, string endTag)
		{
			if (xmlFormatOptions.IsIndentationEnabled)
			{
				sb.Append(newLineIndentation);
				for(int i = 1; i < depth; ++i)
					sb.Append(indentation);
			}

		// Write out null.
			if (data == null)
			{
				// Null gets its own descriptor and literal text, for example <data
				// objType="null">null</data> with unchanged names.
				sb.Append(startTag).Append(typeAttribute).Append(nullTypeDescriptor).Append(START_TAG_END);
				sb.Append(nullValue);
				sb.Append(endTag);
				return;
			}

		// Write out the data with the correct xml element.
			Type type = data.GetType();
			if (type == STRING)
			{
				sb.Append(startTag).Append(typeAttribute).Append(stringTypeDescriptor).Append(START_TAG_END);
				sb.Append(Escape((string)data));
				sb.Append(endTag);
			}
			else if (type.IsPrimitive)
			{
				// Each primitive writes its descriptor, then plain ToString when its format field
				// is null, or ToString(format) otherwise. Int16, UInt16, UInt32, Byte and SByte
				// share integerFormat, Int64 and UInt64 share longFormat, and all integer widths
				// report the integer descriptor.
				if (type == BOOLEAN)
				{
					sb.Append(startTag).Append(typeAttribute).Append(booleanTypeDescriptor).Append(START_TAG_END);
					sb.Append(Escape((bool)data ? trueValue : falseValue));
					sb.Append(endTag);
				}
				else if (type == INT32)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = integerFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((System.Int32)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == INT64)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = longFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((Int64)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == SINGLE)
				{
					sb.Append(startTag).Append(typeAttribute).Append(floatTypeDescriptor).Append(START_TAG_END);
					string format = floatFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((Single)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == DOUBLE)
				{
					sb.Append(startTag).Append(typeAttribute).Append(doubleTypeDescriptor).Append(START_TAG_END);
					string format = doubleFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((System.Double)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == INT16)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = integerFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((Int16)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == UINT16)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = integerFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((UInt16)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == UINT32)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = integerFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((UInt32)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == UINT64)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = longFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((UInt64)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == BYTE)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = integerFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((System.Byte)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == SBYTE)
				{
					sb.Append(startTag).Append(typeAttribute).Append(integerTypeDescriptor).Append(START_TAG_END);
					string format = integerFormat;
					if (format==null)
						sb.Append(Escape(data.ToString()));
					else
						sb.Append(Escape(((SByte)data).ToString(format)));
					sb.Append(endTag);
				}
				else if (type == CHAR)
				{
					// A char is reported as a one-character string.
					sb.Append(startTag).Append(typeAttribute).Append(stringTypeDescriptor).Append(START_TAG_END);
					sb.Append(Escape(data.ToString()));
					sb.Append(endTag);
				}
			}
			else if (type == DATE_TIME)
			{
				sb.Append(startTag).Append(typeAttribute).Append(dateTimeTypeDescriptor).Append(START_TAG_END);
				string format = dateTimeFormat;
				if (format==null)
					sb.Append(Escape(data.ToString()));
				else
					sb.Append(Escape(((DateTime)data).ToString(format)));
				sb.Append(endTag);
			}
			else if (type == DECIMAL)
			{
				sb.Append(startTag).Append(typeAttribute).Append(decimalTypeDescriptor).Append(START_TAG_END);
				string format = decimalFormat;
				if (format==null)
					sb.Append(Escape(data.ToString()));
				else
					sb.Append(Escape(((System.Decimal)data).ToString(format)));
				sb.Append(endTag);
			}
			else if (data is XmlDocument)
			{
				// WriteContentTo emits the document's children rather than the document node
				// itself, into the same builder through a StringWriter. This markup is not
				// escaped, so it stays XML inside the element.
				sb.Append(startTag).Append(typeAttribute).Append(xmlTypeDescriptor).Append(START_TAG_END);
				((XmlDocument)data).WriteContentTo(new XmlTextWriter(new StringWriter(sb)));	
				sb.Append(endTag);
			}
			else if (data is XmlNode)
			{
				// Any other node is written together with itself via WriteTo.
				sb.Append(startTag).Append(typeAttribute).Append(xmlTypeDescriptor).Append(START_TAG_END);
				((XmlNode)data).WriteTo(new XmlTextWriter(new StringWriter(sb)));	
				sb.Append(endTag);
			}
			else if (type == TIMESPAN)
			{
				// Writes an ISO 8601 duration, so 1 day, 2 h, 3 min and 4.005 s becomes
				// P1DT2H3M4.005S. The fraction is left out when Milliseconds is 0, and
				// millisecondStrings pads it to three digits, so 5 ms appears as 005 rather than
				// 5.
				TimeSpan duration = (TimeSpan)data;
				sb.Append(startTag).Append(typeAttribute).Append(timespanTypeDescriptor).Append(START_TAG_END);
				sb.Append(P_CHAR);
				sb.Append(duration.Days).Append(DT);
				sb.Append(duration.Hours).Append(H_CHAR);
				sb.Append(duration.Minutes).Append(M_CHAR);
				sb.Append(duration.Seconds);
				if (duration.Milliseconds > 0)
				{
					sb.Append(PERIOD_CHAR).Append(millisecondStrings[duration.Milliseconds]);
				}
				sb.Append(S_CHAR);
				sb.Append(endTag);
			}
			else if (type.IsArray)
			{
				// An array at or past MaximumDepth writes no element at all; only the leading
				// indentation has been emitted. Elements are one level deeper and use the value
				// tags.
				if (depth < MaximumDepth)
				{
					sb.Append(startTag).Append(typeAttribute).Append(listTypeDescriptor).Append(START_TAG_END);
					++depth;
					Array array = (Array)data;
					foreach (object element in array)
						FormatData(element, sb, depth, valueStartTag, valueEndTag);

					// The closing tag lines up with the opening one. Depth was incremented, so the
					// loop runs depth-2 times, and a top-level array closes with
					// newLineIndentation alone.
					if (xmlFormatOptions.IsIndentationEnabled)
					{
						sb.Append(newLineIndentation);
						for(int i = 1; i < depth-1; ++i)
							sb.Append(indentation);
					}

					sb.Append(endTag);
				}
			}
			else if (data is IDictionary)
			{
				if (depth<MaximumDepth)
				{
					sb.Append(startTag).Append(typeAttribute).Append(dictionaryTypeDescriptor).Append(START_TAG_END);
					// Depth rises by two because entries sit one level below the map, and their
					// key and value one level below the entry. For a top-level map depth becomes
					// 3: entry tags get two indentation units, keys and values three, and the
					// closing tag one, matching the opening.
					depth += 2;
					IDictionary dict = (IDictionary)data;
					IEnumerator e = dict.Keys.GetEnumerator();
					while (e.MoveNext())
					{
						object o;

						if (xmlFormatOptions.IsIndentationEnabled)
						{
							sb.Append(newLineIndentation);
							for(int i = 0; i < depth-2; ++i)
								sb.Append(indentation);
						}

						// Entry elements carry no type attribute. Each holds the key element
						// followed by the value element looked up with dict[o].
						sb.Append(entryStartTag);

						o = e.Current;
						FormatData(o, sb, depth, keyStartTag, keyEndTag);
						FormatData(dict[o], sb, depth, valueStartTag, valueEndTag);

						if (xmlFormatOptions.IsIndentationEnabled)
						{
							sb.Append(newLineIndentation);
							for(int i = 0; i < depth-2; ++i)
								sb.Append(indentation);
						}

						sb.Append(entryEndTag);
					}
					if (xmlFormatOptions.IsIndentationEnabled)
					{
						sb.Append(newLineIndentation);
						for(int i = 1; i < depth-2; ++i)
							sb.Append(indentation);
					}

					sb.Append(endTag);
				}
			}
			else if (data is IEnumerable)
			{
				if (depth < MaximumDepth)
				{
					// Any other enumerable is written as a list, with the same depth limit and
					// indentation rules as arrays.
					sb.Append(startTag).Append(typeAttribute).Append(listTypeDescriptor).Append(START_TAG_END);
					++depth;
					IEnumerator e = ((IEnumerable)data).GetEnumerator();
					while(e.MoveNext())
					{
						FormatData(e.Current, sb, depth, valueStartTag, valueEndTag);
					}
					if (xmlFormatOptions.IsIndentationEnabled)
					{
						sb.Append(newLineIndentation);
						for(int i = 1; i < depth-1; ++i)
							sb.Append(indentation);
					}

					sb.Append(endTag);
				}
			}
			else
			{
				// Anything else looks up a TypeFormatter for its runtime type. The formatter
				// supplies its own descriptor, and its output is escaped unless it requests
				// pass-through. Without a formatter the value falls back to ToString under the
				// string descriptor.
				TypeFormatter tf = GetTypeFormatter(type);
				if (tf != null)
				{
					sb.Append(startTag).Append(typeAttribute).Append(tf.SupportedTypeDescriptor).Append(START_TAG_END);
					if (tf.IsPassThroughRequested)
						sb.Append(tf.Format(data));
					else
						sb.Append(Escape(tf.Format(data)));
					sb.Append(endTag);
				}
				else
				{
					sb.Append(startTag).Append(typeAttribute).Append(stringTypeDescriptor).Append(START_TAG_END);
					sb.Append(Escape(data.ToString()));
					sb.Append(endTag);
				}
			}
		}

		/// <summary>
		/// Each IndexOf check skips the Replace allocation when the character is absent. For
		/// example, a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp; &amp;quot;c&amp;quot;.
		/// </summary>
		private static string Escape(string s)
		{
			if (s==null)
				return null;

			// Ampersands must be replaced first. Otherwise the '&' of each escape added below
			// would be escaped again, turning "<" into "&amp;lt;" instead of "&lt;". A null input
			// returns null, which StringBuilder.Append treats as appending nothing.
			if (s.IndexOf(AMPERSAND_CHAR) >= 0)
				s = s.Replace(AMPERSAND, AMPERSAND_ESCAPE);

			if (s.IndexOf(APOSTROPHE_CHAR) >= 0)
				s = s.Replace(APOSTROPHE, APOSTROPHE_ESCAPE);

			if (s.IndexOf(LESS_THAN_CHAR) >= 0)
				s = s.Replace(LESS_THAN, LESS_THAN_ESCAPE);

			if (s.IndexOf(GREATER_THAN_CHAR) >= 0)
				s = s.Replace(GREATER_THAN, GREATER_THAN_ESCAPE);

			if (s.IndexOf(QUOTE_CHAR) >= 0)
				s = s.Replace(QUOTE, QUOTE_ESCAPE);

			return s;
		}

		/// <summary>
		/// Trims the name and rejects null or an empty result. It then turns hyphens and
		/// underscores into spaces and checks every character against VALID_XML_NAME_CHARACTERS, so
		/// "my-name_x" returns "my name x" while a digit throws ArgumentException.
		/// </summary>
		private static string ValidateXMLName(string name)
		{
			if (name == null)
				throw new ArgumentNullException();
			
			name = name.Trim();
			if (name.Equals(BLANK_STRING))
				throw new ArgumentException("The name must contain characters");

			name = name.Replace(HYPHEN, SPACE);
			name = name.Replace(UNDERSCORE, SPACE);
			for (int i = 0; i < name.Length; ++i)
				if (VALID_XML_NAME_CHARACTERS.IndexOf(name[i]) < 0)
					throw new System.ArgumentException("Character "+name[i]+" not allowed");

			return name;
		}

		/// <summary>
		/// Starts from a default formatter and assigns the options through the setter so its tags
		/// are rebuilt. It then adds a Copy() of each type formatter and copies every format and
		/// flag field.
		/// </summary>
		public override DataFormatter Copy()
		{
			XMLDataFormatter df = new XMLDataFormatter();

			df.XMLFormatOptions = xmlFormatOptions.Copy();

			TypeFormatter[] formatters = TypeFormatters;
			for (int i = 0; i < formatters.Length; ++i)
				df.AddTypeFormatter(formatters[i].Copy());

			df.dateTimeFormat = dateTimeFormat;
			df.decimalFormat = decimalFormat;
			df.doubleFormat = doubleFormat;
			df.falseValue = falseValue;
			df.floatFormat = floatFormat;
			df.integerFormat = integerFormat;
			df.isKeySortingEnabled = isKeySortingEnabled;
			df.isListSortingEnabled = isListSortingEnabled;
			df.longFormat = longFormat;
			df.trueValue = trueValue;

			return df;
		}

	// String Constants
		private const string AMPERSAND = "&";
		private const string APOSTROPHE = "'";
		private const string BLANK_STRING = "";
		private const string COLON = ":";
		private const string GREATER_THAN = ">";
		private const string HYPHEN = "-";
		private const string LESS_THAN = "<";
		private const string PERIOD = ".";
		private const string QUOTE = "\"";
		private const string SPACE = " ";
		private const string UNDERSCORE = "_";

		// Char Constants
		private const char AMPERSAND_CHAR = '&';
		private const char APOSTROPHE_CHAR = '\'';
		private const char COLON_CHAR = ':';
		private const char GREATER_THAN_CHAR = '>';
		private const char HYPHEN_CHAR = '-';
		private const char LESS_THAN_CHAR = '<';
		private const char PERIOD_CHAR = '.';
		private const char QUOTE_CHAR = '"';
		private const char SPACE_CHAR = ' ';
		private const char UNDERSCORE_CHAR = '_';

		/// <summary>
		/// Lists only the space and ASCII letters. Hyphens and underscores are absent because
		/// ValidateXMLName maps them to spaces first.
		/// </summary>
		private const string VALID_XML_NAME_CHARACTERS = " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

	// DateTime & TimeSpan Constants
		private const string TIMESTAMP_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";

	// XML Constants
		private const string START_TAG_END = QUOTE+GREATER_THAN;
		private const string SINGLE_TAG_END = QUOTE+"/"+GREATER_THAN;
		
	// Duration Constants
		private const char T_CHAR = 'T';
		private const char P_CHAR = 'P';
		private const char H_CHAR = 'H';
		private const char M_CHAR = 'M';
		private const char S_CHAR = 'S';
		/// <summary>
		/// Separates the day count from the time part of a duration.
		/// </summary>
		private const string DT = "DT";

	// Escapes
		private const string AMPERSAND_ESCAPE = "&amp;";
		private const string APOSTROPHE_ESCAPE = "&apos;";
		private const string LESS_THAN_ESCAPE = "&lt;";
		private const string GREATER_THAN_ESCAPE = "&gt;";
		private const string QUOTE_ESCAPE = "&quot;";

	// Type Descriptors
		private const string nullTypeDescriptor = "null";
		private const string nullValue = "null";
		private const string binaryTypeDescriptor = "binary";
		private const string booleanTypeDescriptor = "boolean";
		private const string dateTimeTypeDescriptor = "dateTime";
		private const string decimalTypeDescriptor = "decimal";
		private const string doubleTypeDescriptor = "double";
		private const string timespanTypeDescriptor = "duration";
		private const string floatTypeDescriptor = "float";
		private const string integerTypeDescriptor = "integer";
		private const string stringTypeDescriptor = "string";
		private const string listTypeDescriptor = "list";
		private const string dictionaryTypeDescriptor = "map";
		private const string xmlTypeDescriptor = "xml";

	/// <summary>
	/// CRLF on every platform, written before each indented element.
	/// </summary>
	private static readonly string NEW_LINE = new string(new char[]{'\r', '\n'});

	/// <summary>
	/// A shared Constants table where index n holds n zero-padded to three digits, for 0 to 999.
	/// </summary>
	private static string[] millisecondStrings = Constants.MillisecondStrings;

	/// <summary>
	/// Tag fragments built by Initialize. The start tags that end in a space expect the type
	/// attribute next.
	/// </summary>
	private string dataStartTag;
	private string dataEndTag;
	private string valueStartTag;
	private string valueEndTag;
	private string entryStartTag;
	private string entryEndTag;
	private string keyStartTag;
	private string keyEndTag;
	private string typeAttribute;
	private LANRORIA.Logger.Logging.Xml.XMLFormatOptions xmlFormatOptions;

	/// <summary>
	/// Base names that Initialize passes through the options' name formatting methods.
	/// </summary>
	private string dataElementName = "data";
	private string typeAttributeName = "objType";
	private string entryElementName = "entry";
	private string keyElementName = "key";
	private string valueElementName = "value";

	/// <summary>
	/// Placeholder values that Initialize replaces in both constructors.
	/// </summary>
	private string indentation = "   ";
	private string newLineIndentation = NEW_LINE+"   ";
	}
}
