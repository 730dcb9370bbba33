/*
 * Writes a LoggerException as an XML element. FormatExceptionHeader opens the exception element
 * with a timestamp, an optional source and the exception's type name, and FormatExceptionFooter
 * adds a self-closed logger element, the escaped message and stack trace, then the end tag.
 * GetExceptionListHeader and GetExceptionListFooter return the tags of the element that wraps the
 * list. Initialize builds every tag and attribute string from a copy of the XML format options and
 * caches them in fields, so the format methods only concatenate. It runs from both constructors
 * and again whenever XMLFormatOptions is set, under the monitor lock.
 */
using System;
using System.Text;
using System.Diagnostics;

using LANRORIA.Logger.Logging.Xml;
using LANRORIA.Logger.Logging.EventFormatters;

namespace LANRORIA.Logger.Logging.Exceptions
{
    /// <summary>
    /// Implements an XML exception formatter.
    /// </summary>
    public sealed class XMLExceptionFormatter : ExceptionFormatter
    {
        #region Constructors

        /// <summary>
        /// Initializes a formatter with default XML format options.
        /// </summary>
        public XMLExceptionFormatter()
            : base(new XMLEventFormatter())
        {
            // The options come from the XMLEventFormatter built for the base call, and Initialize
            // then builds the tag strings from them.
            this.xmlFormatOptions = ((XMLEventFormatter)this.eventFormatter).XMLFormatOptions;
            // Until Initialize runs, every cached tag and attribute field is null, so it must run
            // before any formatting.
            this.Initialize();
        }

        /// <summary>
        /// Initializes a formatter with the specified XML format options.
        /// </summary>
        /// <param name="_xmlFormatOptions">The XML format options to use.</param>
        public XMLExceptionFormatter(XMLFormatOptions _xmlFormatOptions)
            : base(new XMLEventFormatter(_xmlFormatOptions))
        {
            if (_xmlFormatOptions == null)
            {
                throw(new ArgumentNullException());
            }

            // The same options value was passed to the XMLEventFormatter in the base call; it is
            // kept here for building the tags.
            this.xmlFormatOptions = _xmlFormatOptions;
            this.Initialize();
        }

        #endregion

        #region XMLFormatOptions Property

        /// <summary>
        /// The XML format options.
        /// </summary>
        /// <remarks>This property does not support concurrent updates.</remarks>
        /// <exception cref="ArgumentNullException"><paramref>value</paramref> is null.</exception>
        public XMLFormatOptions XMLFormatOptions
        {
            get
            {
                return(this.xmlFormatOptions);
            }
            set
            {
                if (value == null)
                {
                    throw(new ArgumentNullException());
                }

                // Initialize takes this same monitor again; Monitor locks are reentrant on one
                // thread, so the nested lock does not block.
                lock (this.monitor)
                {
                    // The event formatter gets the new options too, so event and exception output
                    // are built from the same options.
                    xmlFormatOptions = value;
                    ((XMLEventFormatter)eventFormatter).XMLFormatOptions = this.xmlFormatOptions;
                    this.Initialize();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// NEW_LINE followed by three spaces, put before each child element when indentation is
        /// enabled.
        /// </summary>
        private static readonly string NEW_LINE_INDENTATION = NEW_LINE + INDENTATION;

        /// <summary>
        /// Appends the exception start tag and related information to the specified <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <param name="sb">The StringBuilder.</param>
        protected override void FormatExceptionHeader(LoggerException e
            , StringBuilder sb)
        {
            // exceptionStartTag is left open, for example "<exception", so the attribute strings
            // can follow it.
            sb.Append(this.exceptionStartTag);
            sb.Append(this.timestampAttribute);

            // The timestamp is built from the base class lookup tables, indexed by each DateTime
            // component, with the same separators as DEFAULT_DATE_FORMAT: year-month-day, 'T',
            // hour:minute:second, '.', milliseconds, then TIME_ZONE.
            if (this.isDefaultDateFormat)
            {
                DateTime now = DateTime.Now;

                sb.Append(ExceptionFormatter.yearStrings[now.Year]).Append('-');
                sb.Append(ExceptionFormatter.dateStrings[now.Month]).Append('-');
                sb.Append(ExceptionFormatter.dateStrings[now.Day]).Append('T');
                sb.Append(ExceptionFormatter.dateStrings[now.Hour]).Append(':');
                sb.Append(ExceptionFormatter.dateStrings[now.Minute]).Append(':');
                sb.Append(ExceptionFormatter.dateStrings[now.Second]).Append('.');
                sb.Append(ExceptionFormatter.millisecondStrings[now.Millisecond]);
                sb.Append(ExceptionFormatter.TIME_ZONE);
            }
            else
            {
                // With a custom format, the result goes into the attribute value as ToString
                // returns it.
                sb.Append(DateTime.Now.ToString(this.dateFormat));
            }
            
            // Source can be null. The source attribute is then left out and typeAttribute directly
            // closes the timestamp value.
            string exceptionSource = e.Exception.Source;

            if (exceptionSource != null)
            {
                // sourceAttribute begins with a quote that closes the timestamp value.
                // SecurityElement.Escape replaces the XML special characters in the source text.
                sb.Append(this.sourceAttribute).Append(System.Security.SecurityElement.Escape(exceptionSource));
            }

            // With names left unchanged the result reads, for example, <exception time="..."
            // source="App" objType="System.IO.IOException">, and EXCEPTION_START_TAG_END supplies
            // the closing quote and '>'.
            sb.Append(this.typeAttribute).Append(e.Exception.GetType().FullName);
            sb.Append(EXCEPTION_START_TAG_END);

            if (this.xmlFormatOptions.IsIndentationEnabled)
            {
                sb.Append(NEW_LINE_INDENTATION);
            }
        }

        /// <summary>
        /// Appends the exception end tag and related information to the specified <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <param name="sb">The StringBuilder.</param>
        protected override void FormatExceptionFooter(LoggerException e
            , StringBuilder sb)
        {
            string msg;

            // The indented branch puts each child on its own line with NEW_LINE_INDENTATION. The
            // other branch writes the same elements with no whitespace between them.
            if (this.xmlFormatOptions.IsIndentationEnabled)
            {
                sb.Append(NEW_LINE_INDENTATION);
                sb.Append(this.loggerStartTag);
                // The logger element records the logger's runtime type, not the exception's type,
                // and is self-closed by LOGGER_START_TAG_END. The type attribute's leading quote
                // closes no value here, so it is left off.
                sb.Append(this.typeAttribute, 1, this.typeAttribute.Length - 1).Append(e.Logger.GetType().FullName);
                sb.Append(LOGGER_START_TAG_END);
                
                // A null message gives no text element unless isEmptyTagInclusionEnabled is set,
                // in which case a self-closed empty element is written.
                if (e.Exception.Message != null)
                {
                    msg = e.Exception.Message;

                    // The ampersand must be escaped first. Otherwise the ampersands inside the
                    // later entities would be escaped again, so that < would end up as &amp;lt;.
                    if (msg.IndexOf("&") >= 0) 
                    {
                        msg = msg.Replace("&", AMPERSAND_ESCAPE);
                    }
                    
                    // The escapes run in sequence on the same string. For example, a<b & "c"
                    // becomes a&lt;b &amp; &quot;c&quot;.
                    if (msg.IndexOf("'") >= 0)
                    {
                        msg = msg.Replace("'", APOSTROPHE_ESCAPE);
                    }
                    
                    if (msg.IndexOf("<") >= 0)
                    {
                        msg = msg.Replace("<", LESS_THAN_ESCAPE);
                    }

                    if (msg.IndexOf(">") >= 0)
                    {
                        msg = msg.Replace(">", GREATER_THAN_ESCAPE);
                    }

                    if (msg.IndexOf("\"") >= 0)
                    {
                        msg = msg.Replace("\"", QUOTE_ESCAPE);
                    }

                    sb.Append(NEW_LINE_INDENTATION).Append(this.messageStartTag).Append(msg).Append(this.messageEndTag);
                }
                else if (this.isEmptyTagInclusionEnabled)
                {
                    sb.Append(NEW_LINE_INDENTATION).Append(this.messageEmptyTag);
                }

                // A null stack trace becomes empty, so the trace element is always written,
                // possibly with no content.
                msg = e.Exception.StackTrace ?? string.Empty;
                
                if (msg.IndexOf("&") >= 0) 
                {
                    msg = msg.Replace("&", AMPERSAND_ESCAPE);
                }
                if (msg.IndexOf("'") >= 0)
                {
                    msg = msg.Replace("'", APOSTROPHE_ESCAPE);
                }
                if (msg.IndexOf("<") >= 0)
                {
                    msg = msg.Replace("<", LESS_THAN_ESCAPE);
                }
                if (msg.IndexOf(">") >= 0)
                {
                    msg = msg.Replace(">", GREATER_THAN_ESCAPE);
                }
                if (msg.IndexOf("\"") >= 0)
                {
                    msg = msg.Replace("\"", QUOTE_ESCAPE);
                }
                
                sb.Append(NEW_LINE_INDENTATION).Append(this.stackTraceStartTag).Append(msg).Append(this.stackTraceEndTag);
                // A final NEW_LINE so the exception end tag starts on its own line, without
                // indentation.
                sb.Append(NEW_LINE);
            }
            else
            {
                sb.Append(this.loggerStartTag);
                // Same logger element as in the indented branch: the leading quote of
                // typeAttribute is skipped because no attribute value is open here.
                sb.Append(this.typeAttribute, 1, this.typeAttribute.Length - 1).Append(e.Logger.GetType().FullName);
                sb.Append(LOGGER_START_TAG_END);

                if (e.Exception.Message != null)
                {
                    msg = e.Exception.Message;

                    // Ampersands are escaped first here as well, for the same reason as in the
                    // indented branch.
                    if (msg.IndexOf("&") >= 0) 
                    {
                        msg = msg.Replace("&", AMPERSAND_ESCAPE);
                    }
                    
                    if (msg.IndexOf("'") >= 0)
                    {
                        msg = msg.Replace("'", APOSTROPHE_ESCAPE);
                    }
                    
                    if (msg.IndexOf("<") >= 0)
                    {
                        msg = msg.Replace("<", LESS_THAN_ESCAPE);
                    }

                    if (msg.IndexOf(">") >= 0)
                    {
                        msg = msg.Replace(">", GREATER_THAN_ESCAPE);
                    }

                    if (msg.IndexOf("\"") >= 0)
                    {
                        msg = msg.Replace("\"", QUOTE_ESCAPE);
                    }

                    sb.Append(this.messageStartTag).Append(msg).Append(this.messageEndTag);
                }
                else if (this.isEmptyTagInclusionEnabled)
                {
                    sb.Append(this.messageEmptyTag);
                }

                // As in the indented branch, the trace element is written even when the stack
                // trace is null.
                msg = e.Exception.StackTrace ?? string.Empty;
                
                if (msg.IndexOf("&") >= 0) 
                {
                    msg = msg.Replace("&", AMPERSAND_ESCAPE);
                }
                if (msg.IndexOf("'") >= 0)
                {
                    msg = msg.Replace("'", APOSTROPHE_ESCAPE);
                }
                if (msg.IndexOf("<") >= 0)
                {
                    msg = msg.Replace("<", LESS_THAN_ESCAPE);
                }
                if (msg.IndexOf(">") >= 0)
                {
                    msg = msg.Replace(">", GREATER_THAN_ESCAPE);
                }
                if (msg.IndexOf("\"") >= 0)
                {
                    msg = msg.Replace("\"", QUOTE_ESCAPE);
                }
                
                sb.Append(this.stackTraceStartTag).Append(msg).Append(this.stackTraceEndTag);
             }

            // Closes the element that FormatExceptionHeader opened, whichever branch ran.
            sb.Append(this.exceptionEndTag);
        }

        /// <summary>
        /// Gets the start tag of the exception list.
        /// </summary>
        /// <returns></returns>
        public override string GetExceptionListHeader()
        {
            // Built by Initialize, so it reflects the options in force at the last Initialize
            // call.
            return this.exceptionListStartTag;
        }

        /// <summary>
        /// Gets the end tag of the exception list.
        /// </summary>
        /// <returns></returns>
        public override string GetExceptionListFooter()
        {
            return this.exceptionListEndTag;
        }

        #endregion

        #region Non-Public Members

        /// <summary>
        /// Occurs when any of the formatting properties is set.
        /// Updates the XML format options based upon formatting property values.
        /// </summary>
        /// <remarks>This method does not support concurrent updates.</remarks>
        public override void Initialize()
        {
            lock (this.monitor)
            {
                // Tags are built from a copy, so all of them come from one consistent set of
                // options.
                XMLFormatOptions fixedXMLFormatOptions = this.xmlFormatOptions.Copy();
                string elementName;

                elementName = fixedXMLFormatOptions.GetFormattedElementName(this.exceptionListElementName);
                this.exceptionListStartTag = '<' + elementName + '>';
                this.exceptionListEndTag = "</" + elementName + '>';

                elementName = fixedXMLFormatOptions.GetFormattedElementName(this.exceptionElementName);
                // The exception and logger start tags are left open. The exception tag is closed
                // by EXCEPTION_START_TAG_END after its attributes, and the logger tag is
                // self-closed by LOGGER_START_TAG_END.
                this.exceptionStartTag = '<' + elementName;
                this.exceptionEndTag = "</" + elementName + '>';

                elementName = fixedXMLFormatOptions.GetFormattedElementName(this.loggerElementName);
                this.loggerStartTag = '<' + elementName;

                elementName = fixedXMLFormatOptions.GetFormattedElementName(this.messageElementName);
                this.messageStartTag = '<' + elementName + '>';
                this.messageEndTag = "</" + elementName + '>';
                // Used only for a null message when isEmptyTagInclusionEnabled is set.
                this.messageEmptyTag = '<' + elementName + "/>";

                elementName =fixedXMLFormatOptions.GetFormattedElementName(this.stackTraceElementName);
                this.stackTraceStartTag = '<' + elementName + '>';
                this.stackTraceEndTag = "</" + elementName + '>';

                // The timestamp attribute opens with a space, for example ` time="`. The source
                // and type strings below open with a quote that closes the previous value, for
                // example `" objType="`.
                this.timestampAttribute = ' ' + fixedXMLFormatOptions.GetFormattedAttributeName(this.timestampAttributeName) + "=\"";
                this.sourceAttribute = "\" " + fixedXMLFormatOptions.GetFormattedAttributeName(this.sourceAttributeName) + "=\"";
                this.typeAttribute = "\" " + fixedXMLFormatOptions.GetFormattedAttributeName(this.typeAttributeName) + "=\"";
            }
        }

        private bool isDefaultDateFormat = true;
        private bool isEmptyTagInclusionEnabled;
        /// <summary>
        /// Used only when isDefaultDateFormat is false; otherwise the table-based timestamp is
        /// written.
        /// </summary>
        private string dateFormat = DEFAULT_DATE_FORMAT;
        private XMLFormatOptions xmlFormatOptions;

        private string exceptionListStartTag;
        private string exceptionListEndTag;

        private string exceptionListElementName = "exceptions";

        private string exceptionStartTag;
        private string exceptionEndTag;
        private string exceptionElementName = "exception";

        private string timestampAttribute;
        private string timestampAttributeName = "time";

        private string sourceAttribute;
        private string sourceAttributeName = "source";

        private string typeAttribute;
        private string typeAttributeName = "objType";

        private string loggerStartTag;
        private string loggerElementName = "logger";

        private string messageStartTag;
        private string messageEndTag;
        private string messageEmptyTag;
        private string messageElementName = "text";

        private string stackTraceStartTag;
        private string stackTraceEndTag;
        private string stackTraceElementName = "trace";

        private const string VALID_XML_NAME_CHARACTERS =
            " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string AMPERSAND_ESCAPE = "&amp;";
        private const string APOSTROPHE_ESCAPE = "&apos;";
        private const string LESS_THAN_ESCAPE = "&lt;";
        private const string GREATER_THAN_ESCAPE = "&gt;";
        private const string QUOTE_ESCAPE = "&quot;";

        /// <summary>
        /// The quoted literals keep the separators as written, fff gives milliseconds and zzz the
        /// UTC offset, such as +02:00.
        /// </summary>
        private const string DEFAULT_DATE_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";
        private const string EXCEPTION_START_TAG_END = "\">";
        /// <summary>
        /// Closes the type attribute value and self-closes the logger element, so it has no end
        /// tag.
        /// </summary>
        private const string LOGGER_START_TAG_END = "\"/>";
        private const string INDENTATION = "   ";
        private const char T_CHAR = 'T';

        /// <summary>
        /// Guards Initialize and the XMLFormatOptions setter. The format methods read the cached
        /// fields without taking it.
        /// </summary>
        private readonly object monitor = new object();
        #endregion
    }
}
