/*
 * Turns each logged Event into the text of one XML element, optionally preceded by an XML
 * declaration and laid out with newlines and indentation. Initialize builds the tag and attribute
 * fragments once from the stored element and attribute names and the XMLFormatOptions, and
 * rebuilds them when the options change; the name properties rebuild just their own fragments.
 * Format joins these fragments with escaped event values, hands the context to FormatContext and
 * FormatProperty, and lets the attached XML data formatter write event data into the same
 * StringBuilder. Most attribute fragments begin with the quote that closes the previous attribute
 * value, so they must be appended in a fixed order. The list header and footer wrap a run of
 * formatted events.
 */
using System;
using System.Text;
using System.Threading;
using LANRORIA.Logger.Logging.Xml;
using LANRORIA.Logger.Logging.CommonUtility;

namespace LANRORIA.Logger.Logging.EventFormatters
{
	/// <summary>
	/// Formats event messages into an XML format.
	/// </summary>
	public sealed class XMLEventFormatter : EventFormatter
	{	

		#region Constants

		/// <summary>
		/// Characters that Escape replaces and ValidateXMLName rewrites; Escape checks for the char
		/// form with IndexOf before calling Replace with the string form.
		/// </summary>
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
		/// ValidateXMLName accepts only a space and the ASCII letters, checked after hyphens and
		/// underscores become spaces; digits, dots and colons are rejected, so "level2" throws.
		/// </summary>
		private const string VALID_XML_NAME_CHARACTERS = " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

		private const string TIMESTAMP_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";
		
		/// <summary>
		/// START_TAG_END closes the last attribute value and the start tag together; SINGLE_TAG_END
		/// closes the value and makes the element self-closing, as in &lt;system name="host"/&gt;.
		/// </summary>
		private const string START_TAG_END = "\">";
		private const string SINGLE_TAG_END = "\"/>";
		private const char T_CHAR = 'T';
		private const char P_CHAR = 'P';
		private const char H_CHAR = 'H';
		private const char M_CHAR = 'M';
		private const char S_CHAR = 'S';
		private const string DT = "DT";

		// Escape strings
		private const string AMPERSAND_ESCAPE	 = "&amp;";
		/// <summary>
		/// Escape applies these in the order ampersand, apostrophe, less-than, greater-than, quote.
		/// </summary>
		private const string APOSTROPHE_ESCAPE	 = "&apos;";
		private const string LESS_THAN_ESCAPE  = "&lt;";
		private const string GREATER_THAN_ESCAPE = "&gt;";
		private const string QUOTE_ESCAPE		 = "&quot;";

		// Type descriptors
		private const string binaryTypeDescriptor = "binary";
		private const string booleanTypeDescriptor = "boolean";
		private const string dateTimeTypeDescriptor = "dateTime";
		private const string decimalTypeDescriptor = "decimal";
		private const string doubleTypeDescriptor = "double";
		private const string timespanTypeDescriptor = "duration";
		private const string floatTypeDescriptor = "float";
		private const string integerTypeDescriptor = "integer";
		/// <summary>
		/// FormatProperty writes this descriptor as the type of every context property, because
		/// property values reach it as strings.
		/// </summary>
		private const string stringTypeDescriptor = "string";
		private const string listTypeDescriptor = "list";
		private const string dictionaryTypeDescriptor = "map";
		private const string xmlTypeDescriptor = "xml";

		#endregion Constants
		
		#region Private Fields

		/// <summary>
		/// Shared lookup tables that Format indexes directly by year, by month, day, hour, minute
		/// and second, and by millisecond, so each part of the timestamp is appended as a
		/// ready-made string.
		/// </summary>
		private static string[] yearStrings = LANRORIA.Logger.Logging.Common.Constants.YearStrings;
		private static string[] dateStrings = LANRORIA.Logger.Logging.Common.Constants.DateStrings;
		private static string[] millisecondStrings = LANRORIA.Logger.Logging.Common.Constants.MillisecondStrings;

		/// <summary>
		/// Always CRLF, whatever the platform's Environment.NewLine is.
		/// </summary>
		private static string NEW_LINE = new string(new char[] { '\r', '\n' });

		/// <summary>
		/// Format starts each StringBuilder at stringBufferSize; after this many formatted events
		/// that size falls back to the initial 128.
		/// </summary>
		private const int STRING_BUFFER_INITIAL_SIZE = 128;
		private const int STRING_BUFFER_SIZE_RESET_INTERVAL = 5000;

		// Some VersionInfo tags
		private string contextStartTag ;
		/// <summary>
		/// Fragments for the context block, filled by Initialize; the start tags without "&gt;"
		/// stay open so FormatContext can append attributes before closing them.
		/// </summary>
		private string contextEndTag ;
		private string systemStartTag ;
		private string userStartTag ;
		private string applicationStartTag;
		private string threadStartTag ;
		private string processStartTag ;
		private string propertiesStartTag ;
		private string propertiesEndTag ;
		private string propertiesSingleTag ;
		private string propertyStartTag ;
		private string propertyEndTag ;
		private string nameAttribute ;
		private string tidAttribute ;
		private string pidAttribute ;
		private string priorityAttribute ;
		private string propertyTypeAttribute ;


		// Tags
		private string eventListStartTag;
		/// <summary>
		/// Event fragments built by Initialize: eventStartTag has no "&gt;", timestampAttribute
		/// opens the first attribute, and the level, category, code, application, system and ID
		/// fragments each begin with the quote that closes the previous value.
		/// </summary>
		private string eventListEndTag;
		private string eventStartTag;
		private string eventEndTag;
		private string messageStartTag;
		private string messageEndTag;
		private string messageSingleTag;
		private string idAttribute;
		private string timestampAttribute;
		private string levelAttribute;
		private string categoryAttribute;
		private string codeAttribute;
		private string applicationNameAttribute;
		private string systemNameAttribute ;
		private string dataStartTag;
		private string dataEndTag;
		private string valueStartTag;
		private string valueEndTag;
		private string entryStartTag;
		private string entryEndTag;
		private string keyStartTag;
		private string keyEndTag;
		private string typeAttribute;

		// Tag names
		private string xmlVersionLine ="<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
		/// <summary>
		/// Names as given, before formatting; Initialize and the name properties pass them through
		/// GetFormattedElementName or GetFormattedAttributeName before building tags, and a default
		/// may contain a space, as "application name" does.
		/// </summary>
		private string eventListElementName = "events";
		private string eventElementName = "event";
		private string messageElementName = "text";
		private string idAttributeName = "id";
		private string timestampAttributeName = "time";
		private string levelAttributeName = "logLevel";
		private string categoryAttributeName = "category";
		private string codeAttributeName = "code";
		private string applicationNameAttributeName = "application name";
		private string systemNameAttributeName = "system name" ;
		private string dataElementName = "data";
		private string typeAttributeName = "objType";
		private string entryElementName = "entry";
		private string keyElementName= "key";
		private string valueElementName = "value";
		/// <summary>
		/// Words that FormatContext writes as the value of the thread priority attribute.
		/// </summary>
		private string minimumValue = "minimum";
		private string lowValue = "low";
		private string normalValue = "normal";
		private string highValue = "high";
		private string maximumValue = "maximum";

		// Names of VersionInfo tags
		private string contextElementName = "context";
		private string systemElementName = "system";
		private string userElementName = "user";
		private string applicationElementName = "application";
		private string threadElementName = "thread";
		private string processElementName = "process";
		private string propertiesElementName = "properties";
		private string propertyElementName = "property";
		private string nameAttributeName = "name";
		private string tidAttributeName = "tid";
		private string pidAttributeName= "pid";
		private string priorityAttributeName= "priority" ;

		// Normally 3 spaces
		private string indentation = "   ";

		// [NewLine] + 3 spaces
		private string newLineIndentation = NEW_LINE + "   ";

		// String buffer size used for formatting events into strings
		private int stringBufferSize = STRING_BUFFER_INITIAL_SIZE;

		// This value helps us to prevent really long lived EventFormatter instances from
		// permanently holding internal StringBuilder buffers that are unnecessarily large.
		private int stringBufferCount;

		private XMLFormatOptions xmlFormatOptions;
		
		#endregion Private Fields


		/// <summary>
		/// Creates an instance of XMLEventFormatter class.
		/// </summary>
		public XMLEventFormatter(XMLFormatOptions _xmlFormatOptions) 
		{
			
			// Copying first keeps later changes to the argument from reaching this formatter; the
			// data formatter is built with the same copy, so both start with identical options.
			xmlFormatOptions = _xmlFormatOptions.Copy();
			dataFormatter = new LANRORIA.Logger.Logging.DataFormatters.XMLDataFormatter(xmlFormatOptions);

			// Must run before Format, since every tag fragment field is null until Initialize
			// fills it.
			Initialize();
		}
		

		/// <summary>
		/// Creates an instance of XMLEventFormatter class.
		/// </summary>
		public XMLEventFormatter() 
		{

			// Default options are used for both this formatter and its data formatter.
			xmlFormatOptions = new XMLFormatOptions();
			dataFormatter = new LANRORIA.Logger.Logging.DataFormatters.XMLDataFormatter(xmlFormatOptions);

			Initialize();
		}
		

		#region Public Properties

		/// <summary>
		/// XML format options used by this formatter.
		/// </summary>
		public XMLFormatOptions XMLFormatOptions
		{
			get
			{
				// Returns a copy, so changing the result does not affect this formatter until it
				// is assigned back through the setter.
				return this.xmlFormatOptions.Copy();
			}
			set
			{
				if (value == null)
				{
					// A null value is rejected before the lock, leaving the current options and
					// tags unchanged.
					throw new ArgumentNullException();
				}
				lock (this.monitor)
				{
					// The copy is stored before Initialize because Initialize reads
					// this.xmlFormatOptions; the data formatter is given the options too, so data
					// elements follow the same naming and layout.
					this.xmlFormatOptions = value.Copy();
					((LANRORIA.Logger.Logging.DataFormatters.XMLDataFormatter)(this.dataFormatter)).XMLFormatOptions = value;
					// Initialize rebuilds from the stored name fields, so names changed through
					// the name properties survive a change of options.
					Initialize();
				}
			}
		}

		#endregion Public Properties


		#region Private Initialization &  Update Methods

		/// <summary>
		/// Accepts only an XMLDataFormatter, returning false for any other kind, and hands it this
		/// formatter's current options so a replacement data formatter writes data the same way as
		/// the rest of the event.
		/// </summary>
		protected override bool UpdateDataFormatter(DataFormatter _newDataFormatter) 
		{
			if (!(_newDataFormatter is LANRORIA.Logger.Logging.DataFormatters.XMLDataFormatter))
			{
				return false;
			}
			((LANRORIA.Logger.Logging.DataFormatters.XMLDataFormatter)_newDataFormatter).XMLFormatOptions = this.xmlFormatOptions;
			return true;
		}

		/// <summary>
		/// Returns false for null; otherwise picks the declaration. Encoding does not overload ==,
		/// so these are reference comparisons: only the shared instances from Encoding.UTF8,
		/// Encoding.UTF7 and Encoding.Unicode match, and any other encoding, even a separately
		/// built UTF-8 one, gets a declaration with no encoding attribute.
		/// </summary>
		protected override bool UpdateEncoding(Encoding _newEncoding)
		{
			if (_newEncoding == null)
			{
				return false;
			}

			if (_newEncoding == Encoding.UTF8)
			{
				this.xmlVersionLine ="<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
			}
			else if (_newEncoding == Encoding.UTF7)
			{
				this.xmlVersionLine ="<?xml version=\"1.0\" encoding=\"UTF-7\"?>";
			}
			else if (_newEncoding == Encoding.Unicode)
			{
				// Encoding.Unicode is UTF-16, so that is the label written.
				this.xmlVersionLine ="<?xml version=\"1.0\" encoding=\"UTF-16\"?>";
			}
			else
			{
				this.xmlVersionLine = "<?xml version=\"1.0\"?>";
			}
			return true;
		}

		/// <summary>
		/// Initializes/updates tag strings if necessary.
		/// </summary>
		override public void Initialize()
		{
			// Setters and other Initialize calls take the same monitor, so they do not interleave
			// with this rebuild of the fragments.
			lock (this.monitor)
			{
				XMLFormatOptions localXMLFormatOptions = this.xmlFormatOptions;

				// PadLeft on an empty string yields IndentationWidth spaces; a width of 3 gives
				// three spaces, and newLineIndentation is CRLF followed by them.
				this.indentation = "".PadLeft(localXMLFormatOptions.IndentationWidth);
				this.newLineIndentation = NEW_LINE + this.indentation;

				string name = localXMLFormatOptions.GetFormattedElementName(this.eventListElementName);
				this.eventListStartTag = "<" + name + ">";
				this.eventListEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedElementName(this.eventElementName);
				// Left open without ">" so Format can append the attributes before START_TAG_END
				// closes the tag.
				this.eventStartTag = "<" + name;
				this.eventEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedElementName(this.messageElementName);
				this.messageStartTag = "<" + name + ">";
				this.messageEndTag = "</" + name + ">";
				// Self-closing form of the message element, built alongside the start and end
				// tags.
				this.messageSingleTag = "<" + name + "/>";

				// Timestamp attribute name
				this.timestampAttribute = " " + localXMLFormatOptions.GetFormattedAttributeName(this.timestampAttributeName) + "=\"";

				// Level attribute name
				this.levelAttribute = "\" " + localXMLFormatOptions.GetFormattedAttributeName(this.levelAttributeName) + "=\"";

				// Category attribute name
				this.categoryAttribute = "\" " + localXMLFormatOptions.GetFormattedAttributeName(this.categoryAttributeName) + "=\"";

				// Code attribute name
				this.codeAttribute = "\" " + localXMLFormatOptions.GetFormattedAttributeName(this.codeAttributeName) + "=\"";

				// Application name attribute name
				this.applicationNameAttribute = "\" " + localXMLFormatOptions.GetFormattedAttributeName(this.applicationNameAttributeName) + "=\"";

				// System name attribute name
				this.systemNameAttribute = "\" " + localXMLFormatOptions.GetFormattedAttributeName(this.systemNameAttributeName) + "=\"";


				// ID attribute name
				this.idAttribute = "\" " + localXMLFormatOptions.GetFormattedAttributeName(this.idAttributeName) + "=\"";

				// The data, key and value start tags end with a space instead of ">" so an
				// attribute can follow; the entry start tag is complete.
				name = localXMLFormatOptions.GetFormattedElementName(this.dataElementName);
				this.dataStartTag = "<" + name + " ";
				this.dataEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedElementName(this.entryElementName);
				this.entryStartTag = "<" + name + ">";
				this.entryEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedElementName(this.keyElementName);
				this.keyStartTag = "<" + name + " ";
				this.keyEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedElementName(this.valueElementName);
				this.valueStartTag = "<" + name + " ";
				this.valueEndTag = "</" + name + ">";

				// typeAttribute has no leading space or quote, unlike propertyTypeAttribute below,
				// which first closes the name value in front of it.
				this.typeAttribute = localXMLFormatOptions.GetFormattedAttributeName(this.typeAttributeName) + "=\"";


				name = localXMLFormatOptions.GetFormattedElementName(this.contextElementName);
				this.contextStartTag = "<" + name + ">";
				this.contextEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedElementName(this.systemElementName);
				// The system, user, application, process, thread and property start tags stay open
				// for attributes; FormatContext and FormatProperty close them.
				this.systemStartTag = "<" + name;

				name = localXMLFormatOptions.GetFormattedElementName(this.userElementName);
				this.userStartTag = "<" + name;

				name = localXMLFormatOptions.GetFormattedElementName(this.applicationElementName);
				this.applicationStartTag = "<" + name;
				
				name = localXMLFormatOptions.GetFormattedElementName(this.processElementName);
				this.processStartTag = "<" + name;
				
				name = localXMLFormatOptions.GetFormattedElementName(this.threadElementName);
				this.threadStartTag = "<" + name;
				
				name = localXMLFormatOptions.GetFormattedElementName(this.propertiesElementName);
				this.propertiesStartTag = "<" + name + ">";
				this.propertiesEndTag = "</" + name + ">";
				this.propertiesSingleTag = "<" + name + "/>";

				name = localXMLFormatOptions.GetFormattedElementName(this.propertyElementName);
				this.propertyStartTag = "<" + name;
				this.propertyEndTag = "</" + name + ">";

				name = localXMLFormatOptions.GetFormattedAttributeName(this.nameAttributeName);
				// nameAttribute, pidAttribute, tidAttribute and priorityAttribute begin with a
				// space and end with an open quote; the caller appends the value and whatever
				// closes it.
				this.nameAttribute = " " + name + "=\"";

				name = localXMLFormatOptions.GetFormattedAttributeName(this.pidAttributeName);
				this.pidAttribute = " " + name + "=\"";

				name = localXMLFormatOptions.GetFormattedAttributeName(this.tidAttributeName);
				this.tidAttribute = " " + name + "=\"";

				name = localXMLFormatOptions.GetFormattedAttributeName(this.priorityAttributeName);
				this.priorityAttribute = " " + name + "=\"";

				name = localXMLFormatOptions.GetFormattedAttributeName(this.typeAttributeName);
				// Begins with a quote so it closes the property's name value before the type
				// attribute starts.
				this.propertyTypeAttribute = "\" " + name + "=\"";
			}
		}



		#endregion Initialization & Update Methods


		#region Other Properties

		/// <summary>
		/// Name of the root level element that contains all events.
		/// </summary>
		public string EventListElementName
		{
			get
			{
				lock (this.monitor)
				{
					return this.eventListElementName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					// ValidateXMLName may throw before any field changes; on success the validated
					// name is stored and both tags are rebuilt at once with the current options.
					string elementName = ValidateXMLName(value);
					this.eventListElementName = elementName;

					elementName = this.xmlFormatOptions.GetFormattedElementName(this.eventListElementName);
					
					this.eventListStartTag = "<" + elementName + ">";
					this.eventListEndTag = "</" + elementName + ">";					
				}
			}
		}

		/// <summary>
		/// Name of the element that contains a single event.
		/// </summary>
		public string EventElementName
		{
			get
			{
				lock (this.monitor)
				{
					return this.eventElementName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string elementName = ValidateXMLName(value);
					this.eventElementName = elementName;

					elementName = this.xmlFormatOptions.GetFormattedElementName(this.eventElementName);
				
					// Left open without ">", the same as in Initialize, because Format appends the
					// attributes.
					this.eventStartTag = "<" + elementName;
					this.eventEndTag = "</" + elementName + ">";					
				}
			}
		}

		/// <summary>
		/// Name of the element that contains the message.
		/// </summary>
		public string MessageElementName
		{
			get
			{
				lock (this.monitor)
				{
					return this.messageElementName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string elementName = ValidateXMLName(value);
					this.messageElementName = elementName;

					elementName = this.xmlFormatOptions.GetFormattedElementName(this.messageElementName);
				
					this.messageStartTag = "<" + elementName + ">";
					this.messageEndTag = "</" + elementName + ">";					
				}
			}
		}

		/// <summary>
		/// Name of the element that contains the data.
		/// </summary>
		public string DataElementName
		{
			get
			{
				lock (this.monitor)
				{
					return this.dataElementName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string elementName = ValidateXMLName(value);
					this.dataElementName = elementName;

					elementName = this.xmlFormatOptions.GetFormattedElementName(this.dataElementName);
				
					this.dataStartTag = "<" + elementName + ">";
					this.dataEndTag = "</" + elementName + ">";					
				}
			}
		}

		/// <summary>
		/// Name of the attribute which represents the timestamp of an event.
		/// </summary>
		public string TimestampAttributeName
		{
			get
			{
				lock (this.monitor)
				{
					return this.timestampAttributeName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string attributeName = ValidateXMLName(value);
					this.timestampAttributeName = attributeName;
					// Begins with a space, not a quote, because the timestamp is the first
					// attribute after the element name; the other attribute setters begin with the
					// closing quote of the previous value.
					this.timestampAttribute = " " + this.xmlFormatOptions.GetFormattedAttributeName(this.timestampAttributeName) + "=\"";
				}
			}
		}


		/// <summary>
		/// Name of the attribute which represents the log level of an event.
		/// </summary>
		public string LevelAttributeName
		{
			get
			{
				lock (this.monitor)
				{
					return this.levelAttributeName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string attributeName = ValidateXMLName(value);
					this.levelAttributeName = attributeName;
					// Begins with the quote that closes the timestamp value in front of it in
					// Format.
					this.levelAttribute = "\" " + this.xmlFormatOptions.GetFormattedAttributeName(this.levelAttributeName) + "=\"";
				}
			}
		}

		/// <summary>
		/// Name of the attribute which represents the category of an event.
		/// </summary>
		public string CategoryAttributeName
		{
			get
			{
				lock (this.monitor)
				{
					return this.categoryAttributeName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string attributeName = ValidateXMLName(value);
					this.categoryAttributeName = attributeName;
					this.categoryAttribute = "\" " + this.xmlFormatOptions.GetFormattedAttributeName(this.categoryAttributeName) + "=\"";
				}
			}
		}

		/// <summary>
		/// Name of the attribute which represents the code of an event.
		/// </summary>
		public string CodeAttributeName
		{
			get
			{
				lock (this.monitor)
				{
					return this.codeAttributeName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string attributeName = ValidateXMLName(value);
					this.codeAttributeName = attributeName;
					this.codeAttribute = "\" " + this.xmlFormatOptions.GetFormattedAttributeName(this.codeAttributeName) + "=\"";
				}
			}
		}

		/// <summary>
		/// Name of the attribute which represents the ID of an event.
		/// </summary>
		public string IDAttributeName
		{
			get
			{
				lock (this.monitor)
				{
					return this.idAttributeName;
				}
			}
			set
			{
				lock (this.monitor)
				{
					string attributeName = ValidateXMLName(value);
					this.idAttributeName = attributeName;
					this.idAttribute = "\" " +this.xmlFormatOptions.GetFormattedAttributeName(this.idAttributeName) + "=\"";
				}
			}
		}
		#endregion Other Properties


		// Formatting Method Implementation

		#region Event Formatting Method

		/// <summary>
		/// Formats an event message and returns a string representation of it.
		/// </summary>
		override public string Format(Event _event)
		{



			// Starting at the largest length seen recently lets most events fit without the
			// builder growing.
			StringBuilder sb = new StringBuilder(this.stringBufferSize);
			if (this.xmlFormatOptions.IsVersionLineEnabled)
			{
				sb.Append(this.xmlVersionLine);
				// The newline after the declaration is written only when indenting; otherwise the
				// event element follows on the same line.
				if (this.xmlFormatOptions.IsIndentationEnabled)
				{
					sb.Append(NEW_LINE);	
				}
			}
			
			sb.Append(this.eventStartTag);
			sb.Append(this.timestampAttribute);

			// Append timestamp
			sb.Append(yearStrings[_event.Timestamp.Year]).Append('-');
			sb.Append(dateStrings[_event.Timestamp.Month]).Append('-');
			sb.Append(dateStrings[_event.Timestamp.Day]).Append('T');
			
			sb.Append(dateStrings[_event.Timestamp.Hour]).Append(':');
			sb.Append(dateStrings[_event.Timestamp.Minute]).Append(':');
			sb.Append(dateStrings[_event.Timestamp.Second]).Append('.');
			sb.Append(millisecondStrings[_event.Timestamp.Millisecond]);
			sb.Append(GetLocalTimeZone(_event.Timestamp.Month, _event.Timestamp.Day));
			
			sb.Append(this.levelAttribute);
			// The level name is written without escaping; its value is closed by the quote at the
			// start of the next fragment.
			sb.Append(_event.Level.NameLowerCase);

			// Category, code and ID are left out entirely when null; each fragment closes the
			// value before it, so whichever is written last is closed by START_TAG_END.
			if (_event.Category != null)
			{
				sb.Append(this.categoryAttribute).Append(Escape(_event.Category));
				
			}
			if (_event.Code != null)
			{
				sb.Append(this.codeAttribute).Append(Escape(_event.Code));
				
			}
			if(_event.ID != null)
			{
				sb.Append(this.idAttribute).Append(Escape(_event.ID));
				
			}
			// With default names and only a category set, the tag so far reads <event time="…"
			// logLevel="…" category="db">.
			sb.Append(START_TAG_END);

			// When indenting, context and message each start on a new line one indent deep and the
			// end tag goes on a line of its own; the data formatter handles its own layout.
			if (this.xmlFormatOptions.IsIndentationEnabled)
			{
				
				if (_event.Context != null)
				{
					sb.Append(this.newLineIndentation);
					FormatContext(_event.Context, sb);			
				}	
				
				if (_event.Message != null)
				{
				
					sb.Append(this.newLineIndentation).Append(this.messageStartTag).Append(Escape(_event.Message)).Append(this.messageEndTag);
				}
			
				if (_event.Data != null)
				{					
					// The data formatter appends into the same builder, so data comes after the
					// message and before the end tag.
					dataFormatter.Format(_event.Data, sb);					
				}		
				sb.Append(NEW_LINE);
			}
			else
			{
				// Without indentation, context, message and data follow one another with no
				// whitespace.
				if (_event.Context != null)
				{					
					FormatContext(_event.Context, sb);
				}
							
				if (_event.Message != null)
				{
					sb.Append(this.messageStartTag).Append(Escape(_event.Message)).Append(this.messageEndTag);
				}
			
				if (_event.Data != null)
				{					
					dataFormatter.Format(_event.Data, sb);					
				}		
			}
			sb.Append(this.eventEndTag);
			
			// Length of the stringbuilder buffer of this eventformatter instance is one of the following
			// 
			// 1. STRING_BUFFER_INITIAL_SIZE:  When eventformatter is first instantiated
			//									When we reach STRING_BUFFER_SIZE_RESET_INTERVAL
			// 2. At any given time, it will be the maximum length of any event that is encountered.
			//     However this will reset back to STRING_BUFFER_INITIAL_SIZE after every STRING_BUFFER_SIZE_RESET_INTERVAL
			//     number of formats. This prevents really long lived instances from holding gigantic chunks of 
			//     memory indefinitely.

			
			if (this.stringBufferCount < STRING_BUFFER_SIZE_RESET_INTERVAL)
			{
				// The size only grows: events of 300 then 200 characters leave it at 300. Counts 0
				// to 4999 record lengths; the call that finds the count at 5000 resets the size to
				// 128 and the count to 0 without recording its own length.
				if (sb.Length > this.stringBufferSize)
				{
					this.stringBufferSize = sb.Length;
				}
				this.stringBufferCount ++;
			}
			else
			{
				// Reset  stringBufferSize
				this.stringBufferSize = STRING_BUFFER_INITIAL_SIZE;
				
				// Reset string buffer count
				this.stringBufferCount = 0;
			}
			
			// Add suffix if non null
			if(this.suffix != null)
			{
				// The suffix is added after the size is learned, so its length never counts toward
				// stringBufferSize.
				sb.Append(this.suffix);
			}

			return sb.ToString();
		}

		#endregion Event Formatting Method


		#region Private Methods

		/// <summary>
		/// Writes the context element with its children in fixed order: system, user, application,
		/// process, thread, properties. When indenting, children sit two indents deep, each
		/// property three, and the closing tag one.
		/// </summary>
		private void FormatContext(Context context, StringBuilder sb)
		{
			sb.Append(this.contextStartTag);

			// System Name
			string systemName = context.SystemName;
			// The system, user and application elements are each omitted when their name is null.
			if (systemName != null)
			{
				if (this.xmlFormatOptions.IsIndentationEnabled)
				{
					sb.Append(this.newLineIndentation).Append(this.indentation);
				}
				sb.Append(this.systemStartTag).Append(this.nameAttribute).Append(Escape(systemName)).Append(SINGLE_TAG_END);
			}

			// User Name
			string userName = context.UserName;
			if (userName != null)
			{
				if (this.xmlFormatOptions.IsIndentationEnabled)
				{
					sb.Append(this.newLineIndentation).Append(this.indentation);
				}
				sb.Append(this.userStartTag).Append(this.nameAttribute).Append(Escape(userName)).Append(SINGLE_TAG_END);
			}

			// Application Name
			string applicationName = context.ApplicationName;
			if (applicationName != null)
			{
				if (this.xmlFormatOptions.IsIndentationEnabled)
				{
					sb.Append(this.newLineIndentation).Append(this.indentation);
				}
				sb.Append(this.applicationStartTag).Append(this.nameAttribute).Append(Escape(applicationName)).Append(SINGLE_TAG_END);
			}

			// Process tag
			string processId = context.ProcessId.ToString();
			// The process element is written from the string form of ProcessId.
			if (processId != null)
			{
				if (this.xmlFormatOptions.IsIndentationEnabled)
				{
					sb.Append(this.newLineIndentation).Append(this.indentation);
				}
				sb.Append(this.processStartTag).Append(this.pidAttribute).Append(Escape(processId)).Append(SINGLE_TAG_END);
			}

			// Thread tag
			if (this.xmlFormatOptions.IsIndentationEnabled)
			{
				sb.Append(this.newLineIndentation).Append(this.indentation);
			}
			
			// The thread element is always written, even when it has neither a name nor an ID.
			sb.Append(this.threadStartTag);
			// Thread Name
			string name = context.ThreadName;
			if (name != null)
			{
				// nameAttribute leaves the quote open, so each optional thread attribute closes
				// its own value with '"'; the priority value is closed by SINGLE_TAG_END instead.
				// A full tag reads <thread name="worker" tid="7" priority="normal"/>.
				sb.Append(this.nameAttribute).Append(Escape(name)).Append('"');
			}
			
			// Thread ID
			string tid = context.ThreadId.ToString();
			// A ThreadId of zero leaves out the tid attribute; the ID is appended without
			// escaping.
			if (context.ThreadId != 0)
			{
				sb.Append(this.tidAttribute).Append(tid).Append('"');
			}

			// Thread priority
			sb.Append(this.priorityAttribute);
			// Maps the five ThreadPriority levels to the words minimum, low, normal, high and
			// maximum; any other value writes normal.
			switch (context.ThreadPriority)
			{
				case System.Threading.ThreadPriority.Lowest :
					sb.Append(this.minimumValue);
				break;
				case System.Threading.ThreadPriority.BelowNormal :
					sb.Append(this.lowValue);
				break;
				case System.Threading.ThreadPriority.Normal :
					sb.Append(this.normalValue);
				break;
				case System.Threading.ThreadPriority.AboveNormal :
					sb.Append(this.highValue);
				break;
				case System.Threading.ThreadPriority.Highest :
					sb.Append(this.maximumValue);
				break;
				default :
					sb.Append(this.normalValue);
				break;
			}

			// Close thread tag (single)
			sb.Append(SINGLE_TAG_END);

			// Properties tag (single or multiline)
			int propertyCount = context.PropertyCount;
			// With no properties a self-closing tag is written, so a properties element is present
			// in every context.
			if (propertyCount == 0)
			{
				if (this.xmlFormatOptions.IsIndentationEnabled)
				{
					sb.Append(this.newLineIndentation).Append(this.indentation);
				}
				sb.Append(this.propertiesSingleTag);
			}
			else if (this.xmlFormatOptions.IsIndentationEnabled)
			{
				sb.Append(this.newLineIndentation).Append(this.indentation);
				sb.Append(this.propertiesStartTag);

				// Index i runs from 0 to propertyCount - 1 and pairs GetPropertyName(i) with
				// GetProperty(i).
				for (int i = 0; i < propertyCount; i ++)
				{
					FormatProperty(context.GetPropertyName(i), context.GetProperty(i), sb);
				}

				sb.Append(this.newLineIndentation).Append(this.indentation);
				sb.Append(this.propertiesEndTag);
			}
			else
			{
				sb.Append(this.propertiesStartTag);

				for (int i = 0; i < propertyCount; i ++)
				{
					FormatProperty(context.GetPropertyName(i), context.GetProperty(i), sb);
				}

				sb.Append(this.propertiesEndTag);
			}

			// End context tag
			if (this.xmlFormatOptions.IsIndentationEnabled)
			{
				// The closing tag goes one indent deep, matching the line Format opened the
				// context on.
				sb.Append(this.newLineIndentation);
			}

			sb.Append(this.contextEndTag);
		}

		/// <summary>
		/// Writes one property; with default names, name "region" and value "a&amp;b" become
		/// &lt;property name="region" objType="string"&gt;a&amp;amp;b&lt;/property&gt;.
		/// </summary>
		private void FormatProperty(string propertyName, string propertyValue, StringBuilder sb)
		{
			if (this.xmlFormatOptions.IsIndentationEnabled)
			{
				sb.Append(this.newLineIndentation).Append(this.indentation).Append(this.indentation);
			}

			sb.Append(this.propertyStartTag).Append(this.nameAttribute).Append(Escape(propertyName)).Append(this.propertyTypeAttribute);
			sb.Append(stringTypeDescriptor).Append(START_TAG_END);
			sb.Append(Escape(propertyValue));
			sb.Append(this.propertyEndTag);
		}

		#endregion Private Methods

	
		#region Header Footer Methods

		/// <summary>
		/// Returns an EventList header that is appended once to an EventList 
		/// before the actual events are appended.
		/// </summary>
		override public string GetEventListHeader()
		{
			// Only the list start tag; the XML declaration is not part of it and comes from Format
			// for each event when enabled.
			return this.eventListStartTag;
		}

		/// <summary>
		/// Returns an EventList footer that is appended once to an EventList 
		/// after all the  events have been appended.
		/// </summary>
		override public string GetEventListFooter()
		{
			return this.eventListEndTag;
		}

		#endregion Header Footer Methods


		#region Helper methods

		/// <summary>
		/// Escapes special XML characters &amp;, ', &lt;, &gt; and ".
		/// </summary>
		private static string Escape(string s)
		{
			// Null comes back as null; StringBuilder.Append with a null string appends nothing, so
			// a null property name or value leaves an empty spot.
			if (s== null)
			{
				return null;
			}
			// The ampersand is replaced first so that the '&' brought in by the later escapes is
			// not escaped a second time. For example, < becomes &lt;, not &amp;lt;.
			if (s.IndexOf(AMPERSAND_CHAR) >= 0) 
			{
				s = s.Replace(AMPERSAND, AMPERSAND_ESCAPE);
			}
			// Example: a<"b" becomes a&lt;&quot;b&quot;, and an existing &lt; in the input becomes
			// &amp;lt;.
			if (s.IndexOf(APOSTROPHE_CHAR) >= 0) 
			{
				s = s.Replace(APOSTROPHE, APOSTROPHE_ESCAPE);
			}
			if (s.IndexOf(LESS_THAN_CHAR) >= 0) 
			{
				s = s.Replace(LESS_THAN, LESS_THAN_ESCAPE);
			}
			if (s.IndexOf(GREATER_THAN_CHAR) >= 0) 
			{
				s = s.Replace(GREATER_THAN, GREATER_THAN_ESCAPE);
			}
			if (s.IndexOf(QUOTE_CHAR) >= 0) 
			{
				s = s.Replace(QUOTE, QUOTE_ESCAPE);
			}
			
			return s;
		}

		/// <summary>
		/// Normalises a caller's name. " log_level " trims to "log_level" and becomes "log level";
		/// "x.y" throws ArgumentException because of the dot.
		/// </summary>
		private static string ValidateXMLName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}

			name = name.Trim();
			// A name of only whitespace is empty after Trim, so it is rejected here.
			if (name.Equals(BLANK_STRING))
			{
				throw new ArgumentException("The name must contain characters");
			}

			// Replace hyphens and underscores
			name = name.Replace(HYPHEN, SPACE);
			// Hyphens and underscores are turned into spaces before the character check, so they
			// never fail it.
			name = name.Replace(UNDERSCORE, SPACE);

			for (int i = 0; i < name.Length; i ++)
			{
				if (VALID_XML_NAME_CHARACTERS.IndexOf(name[i]) < 0)
				{
					throw new ArgumentException("Character " + name[i] + " not allowed");
				}
			}
			return name;
		}

		#endregion Helper methods
	}
}
