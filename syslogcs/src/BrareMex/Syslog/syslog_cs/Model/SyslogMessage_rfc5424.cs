/*
 * Parses an RFC 5424 syslog datagram byte by byte into its header fields, structured data and
 * message, following the ABNF kept at the top of the class. One index i moves left to right: PRI
 * and VERSION, then TIMESTAMP, HOSTNAME, APP-NAME, PROCID and MSGID, each ending at a space or
 * given as the '-' nil value, then structured data, then the rest as MSG. Structured data is cut
 * into bracketed elements that the nested StructuredDataElem splits further into
 * StructuredDataParameter name/value pairs, each keeping its own raw bytes and text. Malformed
 * input raises ArgumentException or FormatException from the constructors.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrareMex.Syslog.syslog_cs.Model
{
    using System.Globalization;

    public class SyslogMessage_rfc5424 : ISyslogMessage
    {
        #region ABNF

        /*
                     SYSLOG-MSG      = HEADER SP STRUCTURED-DATA [SP MSG]

               HEADER          = PRI VERSION SP TIMESTAMP SP HOSTNAME SP APP-NAME SP PROCID SP MSGID
               PRI             = "<" PRIVAL ">"
               PRIVAL          = 1*3DIGIT ; range 0 .. 191
               VERSION         = NONZERO-DIGIT 0*2DIGIT
               HOSTNAME        = NILVALUE / 1*255PRINTUSASCII

               APP-NAME        = NILVALUE / 1*48PRINTUSASCII
               PROCID          = NILVALUE / 1*128PRINTUSASCII
               MSGID           = NILVALUE / 1*32PRINTUSASCII

               TIMESTAMP       = NILVALUE / FULL-DATE "T" FULL-TIME
               FULL-DATE       = DATE-FULLYEAR "-" DATE-MONTH "-" DATE-MDAY
               DATE-FULLYEAR   = 4DIGIT
               DATE-MONTH      = 2DIGIT  ; 01-12
               DATE-MDAY       = 2DIGIT  ; 01-28, 01-29, 01-30, 01-31 based on
                                         ; month/year
               FULL-TIME       = PARTIAL-TIME TIME-OFFSET
               PARTIAL-TIME    = TIME-HOUR ":" TIME-MINUTE ":" TIME-SECOND
                                 [TIME-SECFRAC]
               TIME-HOUR       = 2DIGIT  ; 00-23
               TIME-MINUTE     = 2DIGIT  ; 00-59
               TIME-SECOND     = 2DIGIT  ; 00-59
               TIME-SECFRAC    = "." 1*6DIGIT
               TIME-OFFSET     = "Z" / TIME-NUMOFFSET
               TIME-NUMOFFSET  = ("+" / "-") TIME-HOUR ":" TIME-MINUTE

               STRUCTURED-DATA = NILVALUE / 1*SD-ELEMENT
               SD-ELEMENT      = "[" SD-ID *(SP SD-PARAM) "]"
               SD-PARAM        = PARAM-NAME "=" %d34 PARAM-VALUE %d34
               SD-ID           = SD-NAME
               PARAM-NAME      = SD-NAME
               PARAM-VALUE     = UTF-8-STRING ; characters '"', '\' and
                                              ; ']' MUST be escaped.
               SD-NAME         = 1*32PRINTUSASCII
                                 ; except '=', SP, ']', %d34 (")

               MSG             = MSG-ANY / MSG-UTF8
               MSG-ANY         = *OCTET ; not starting with BOM
               MSG-UTF8        = BOM UTF-8-STRING
               BOM             = %xEF.BB.BF

               UTF-8-STRING    = *OCTET ; UTF-8 string as specified
                                        ; in RFC 3629

               OCTET           = %d00-255
               SP              = %d32
               PRINTUSASCII    = %d33-126
               NONZERO-DIGIT   = %d49-57
               DIGIT           = %d48 / NONZERO-DIGIT
               NILVALUE        = "-"
         */

        #endregion

        private const char NIL = '-';
        private const char SP = ' ';

        public SyslogMessageType SyslogMsgType { get { return SyslogMessageType.RFC5424; } }
        public byte[] RawBuffer { get; protected set; }
        public string RawMessage { get; protected set; }

        public string PRI { get; protected set; }
        public string PRIVAL { get; protected set; }
        public SyslogSeverity Severity { get; set; }
        public SyslogFacility Facility { get; set; }

        public string VERSION { get; protected set; }
        /// <summary>
        /// Set to 1 by the parameterless constructor and replaced by the parsed VERSION digits.
        /// </summary>
        public ushort Version { get; set; }

        public string HEADER { get; protected set; }
        public string TIMESTAMP { get; protected set; }
        public DateTime TimeStamp { get; set; }

        public string HOSTNAME { get; protected set; }
        /// <summary>
        /// Unlike the RFC 3164 class, HostName can only be set from inside this class.
        /// </summary>
        public string HostName { get; protected set; }
        public string APPNAME { get; protected set; }
        public string AppName { get; set; }
        public string PROCID { get; protected set; }
        public string ProcId { get; set; }
        public string MSGID { get; protected set; }
        public string MsgId { get; set; }

        public string STRUCTUREDDATA { get; protected set; }

        /// <summary>
        /// Created only when the structured data starts with '['; it stays null for the nil value.
        /// </summary>
        public List<StructuredDataElem> StructuredData { get; set; }
        public string MSG { get; protected set; }
        public string Message { get; set; }

        /// <summary>
        /// Defaults that stay in place when a value is not parsed: version 1, Debug, local0 and
        /// DateTime.MinValue.
        /// </summary>
        public SyslogMessage_rfc5424()
        {
            this.Version = 1;
            this.Severity = SyslogSeverity.Debug;
            this.Facility = SyslogFacility.local0;
            this.TimeStamp = DateTime.MinValue;
        }

        public SyslogMessage_rfc5424(Byte[] syslogBuffer) : this()
        {
            if (syslogBuffer == null) throw new ArgumentNullException("syslogBuffer");
            // Accepts 18 to 2048 bytes; a null, shorter or longer buffer, or one not starting with
            // '<', is rejected before any parsing.
            if (syslogBuffer.Length < 18) throw new ArgumentException(string.Format("buffer too short {0}", syslogBuffer.Length), "syslogBuffer");
            if (syslogBuffer.Length > 2048) throw new ArgumentException(string.Format("buffer too long {0}", syslogBuffer.Length), "syslogBuffer");
            if (syslogBuffer[0] != '<') throw new FormatException(string.Format("wrong buffer format, missing '<' in: {0}", Utf8Checker.GetString(syslogBuffer)));

            RawBuffer = new byte[syslogBuffer.Length];
            Array.Copy(syslogBuffer, RawBuffer, syslogBuffer.Length);
            RawMessage = Utf8Checker.GetString(syslogBuffer, syslogBuffer.Length).Trim();
            int i = 1;

            byte[] PRIVAL = new byte[3];
            int j = 0;
            // Same PRIVAL rules as the RFC 3164 parser: one to three digits closed by '>', else
            // FormatException; with no digits PRIVAL is empty and UInt32.Parse throws.
            while (char.IsDigit(Convert.ToChar(ByteAt(syslogBuffer, i))))
            {
                if (j >= PRIVAL.Length) throw new FormatException(string.Format("wrong buffer format, PRIVAL too long in: {0}", Utf8Checker.GetString(syslogBuffer)));
                PRIVAL[j] = syslogBuffer[i];
                j++;
                i++;
            }
            if (ByteAt(syslogBuffer, i) != '>') throw new FormatException(string.Format("wrong buffer format, missing '>' in: {0}", Utf8Checker.GetString(syslogBuffer)));
            this.PRIVAL = Encoding.ASCII.GetString(PRIVAL).Trim(new char[] { '\0' });

            // Both values come from the numeric PRIVAL through the ByteExtensions helpers and are
            // cast to the enums with no range check.
            ushort facility = ByteExtensions.ToUInt16BigEndian(ByteExtensions.ToByteArray(ByteExtensions.GetBits(BitConverter.GetBytes(UInt32.Parse(this.PRIVAL)), 0, 5), 2), 0);
            ushort severity = ByteExtensions.ToUInt16BigEndian(ByteExtensions.ToByteArray(ByteExtensions.GetBits(BitConverter.GetBytes(UInt32.Parse(this.PRIVAL)), 5, 3), 2), 0);
            Facility = (SyslogFacility)facility;
            Severity = (SyslogSeverity)severity;
            i++;

            // i was moved past '>' first, so PRI includes it, e.g. "<165>" for "<165>1 ...", and i
            // now points at the version digits.
            PRI = Encoding.ASCII.GetString(syslogBuffer, 0, i).Trim();

            var idx = i;
            int len = 0;
            // VERSION is the digit run up to a mandatory space; no digits leaves it empty so
            // ushort.Parse throws, and a value above 65535 fails with OverflowException.
            while (char.IsDigit(Convert.ToChar(ByteAt(syslogBuffer, i)))) { i++; len++; }
            VERSION = Encoding.ASCII.GetString(syslogBuffer, idx, len);
            if (ByteAt(syslogBuffer, i) != ' ') throw new FormatException(string.Format("wrong buffer format, missing ' ' after VERSION in: {0}", Utf8Checker.GetString(syslogBuffer)));
            Version = ushort.Parse(VERSION);
            i++;

            var t_idx = i;
            int t_len = 0;
            // Each header field follows one pattern: a leading '-' is taken as the nil value and i
            // steps one byte onto the following space; otherwise i runs to the next space, and
            // ByteAt throws if none is left. The i++ after the branch then skips that space.
            if (ByteAt(syslogBuffer, t_idx) == NIL)
            {
                this.TIMESTAMP = NIL.ToString();
                i++;
            }
            else
            {
                while (ByteAt(syslogBuffer, i) != ' ') { i++; t_len++; }
                this.TIMESTAMP = Encoding.ASCII.GetString(syslogBuffer, t_idx, t_len).Trim();

                DateTime result = DateTime.MinValue;
                // A timestamp that does not parse keeps TimeStamp at DateTime.MinValue while
                // TIMESTAMP still holds its text; one ending in 'Z' or a numeric offset comes back
                // from DateTime.TryParse converted to local time.
                if (DateTime.TryParse(TIMESTAMP, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    TimeStamp = result;
                }
            }
            i++;

            var h_idx = i;
            int h_len = 0;
            // HOSTNAME, and after it APP-NAME, PROCID and MSGID, repeat the timestamp's
            // nil-or-run-to-space pattern.
            if (ByteAt(syslogBuffer, h_idx) == NIL)
            {
                this.HOSTNAME = this.HostName = NIL.ToString();
                i++;
            }
            else
            {
                while (ByteAt(syslogBuffer, i) != ' ') { i++; h_len++; }
                this.HOSTNAME = this.HostName = Encoding.ASCII.GetString(syslogBuffer, h_idx, h_len).Trim();
            }
            i++;

            var a_idx = i;
            int a_len = 0;
            if (ByteAt(syslogBuffer, a_idx) == NIL)
            {
                this.APPNAME = this.AppName = NIL.ToString();
                i++;
            }
            else
            {
                while (ByteAt(syslogBuffer, i) != ' ') { i++; a_len++; }
                this.APPNAME = this.AppName = Encoding.ASCII.GetString(syslogBuffer, a_idx, a_len).Trim();
            }
            i++;

            var p_idx = i;
            int p_len = 0;
            if (ByteAt(syslogBuffer, p_idx) == NIL)
            {
                this.PROCID = this.ProcId = NIL.ToString();
                i++;
            }
            else
            {
                while (ByteAt(syslogBuffer, i) != ' ') { i++; p_len++; }
                this.PROCID = this.ProcId = Encoding.ASCII.GetString(syslogBuffer, p_idx, p_len).Trim();
            }
            i++;

            var m_idx = i;
            int m_len = 0;
            // After MSGID the space is not skipped yet: i stays on the separator so HEADER can end
            // just before it.
            if (ByteAt(syslogBuffer, m_idx) == NIL)
            {
                this.MSGID = this.MsgId = NIL.ToString();
                i++;
            }
            else
            {
                while (ByteAt(syslogBuffer, i) != ' ') { i++; m_len++; }
                this.MSGID = this.MsgId = Encoding.ASCII.GetString(syslogBuffer, m_idx, m_len).Trim();
            }

            // HEADER is bytes 0 up to but not including the space after MSGID, so it covers PRI
            // through MSGID; the following i++ moves onto the structured data.
            HEADER = Utf8Checker.GetString(ByteExtensions.GetByteRange(syslogBuffer, 0, i)).Trim(new char[] { '\0' });
            i++;

            var sd_idx = i;
            int sd_len = 0;
            // Structured data is either '-', leaving i on the space before the message, or a run
            // of bracketed elements; any other first byte leaves STRUCTUREDDATA and StructuredData
            // null and i unchanged.
            if (ByteAt(syslogBuffer, sd_idx) == NIL)
            {
                this.STRUCTUREDDATA = NIL.ToString();
                i++;
            }
            else if (syslogBuffer[i] == ('['))
            {
                // For [a x="1"][b] hi, the ']' followed by '[' closes [a x="1"] and start moves to
                // the second '['; the ']' followed by a space closes [b] and the loop stops with i
                // on that ']'. If the buffer ends before a closing ']', the loop exits without
                // adding the unfinished element.
                StructuredData = new List<StructuredDataElem>();
                var start = i;
                var end = start;
                // Scans byte by byte for ']' and splits elements at "][" boundaries; the last
                // element ends at "] " or at the end of the buffer.
                do
                {
                    i++;
                    sd_len++;
                    if (ByteAt(syslogBuffer, i) == (']'))
                    {
                        end = i;

                        // A ']' right after a backslash is an escaped character inside a parameter
                        // value, so scanning goes on.
                        if (syslogBuffer[i - 1] == ('\\'))
                        {
                            continue; // escaped char, not end of string
                        }
                        // Structured data that runs to the end of the buffer is added whole, and
                        // no message follows.
                        if (i + 1 >= syslogBuffer.Length)
                        {
                            StructuredData.Add(new StructuredDataElem(ByteExtensions.GetByteRange(syslogBuffer, start, i - start + 1)));
                            break; // no more data
                        }
                        if (syslogBuffer[i + 1] == ('['))
                        {
                            try
                            {
                                var se = new StructuredDataElem(ByteExtensions.GetByteRange(syslogBuffer, start, end - start + 1));
                                StructuredData.Add(se);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                            // The next element begins at the '[' just after this ']'.
                            end = start = i + 1;
                            continue;
                        }
                        if (syslogBuffer[i + 1] == (' '))
                        {
                            try
                            {
                                var se = new StructuredDataElem(ByteExtensions.GetByteRange(syslogBuffer, start, i - start + 1));
                                StructuredData.Add(se);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                            break; // now come the message
                        }
                    }
                } while (i + 1 < syslogBuffer.Length);
                // sd_len counts bytes advanced from the opening '[', so the final ']' is one more;
                // i then steps past it, like past the NIL value, so MSG starts after the space.
                this.STRUCTUREDDATA = Utf8Checker.GetString(ByteExtensions.GetByteRange(syslogBuffer, sd_idx, sd_len + 1));
                i++;
            }

            // With i on the last byte there is nothing after the separator, so MSG and Message
            // stay null; this also covers structured data that ended the buffer, where the i++
            // above left i past the end.
            if (i + 1 >= syslogBuffer.Length)
            {
                return; // no more data
            }
            // Skips the separating space; the message runs to the end of the buffer with only NULs
            // trimmed.
            i++; // now starts the message

            // copy the rest of bytes
            MSG = Message = Utf8Checker.GetString(ByteExtensions.GetByteRange(syslogBuffer, i, syslogBuffer.Length - i))
                .Trim(new char[] { '\0' });
        }

        /// <summary>
        /// Static shorthand for the constructor; it throws the same exceptions.
        /// </summary>
        public static SyslogMessage_rfc5424 FromBytes(byte[] syslogBuffer)
        {
            return new SyslogMessage_rfc5424(syslogBuffer);
        }

        /// <summary>
        /// Also used by the nested element and parameter classes; reading past the end raises
        /// FormatException carrying the whole buffer's text.
        /// </summary>
        private static byte ByteAt(byte[] buffer, int index)
        {
            if (index >= buffer.Length) throw new FormatException(string.Format("wrong buffer format, unexpected end of buffer in: {0}", Utf8Checker.GetString(buffer)));
            return buffer[index];
        }

        public override string ToString()
        {
            return RawMessage;
        }

        /// <summary>
        /// One bracketed element such as [id a="1" b="2"]; the constructor takes its bytes
        /// including both brackets, reads the ID and cuts the parameters at their closing quotes.
        /// </summary>
        public class StructuredDataElem
        {
            public byte[] RawBuffer { get; protected set; }
            public string RawData { get; protected set; }
            public string SDID { get; protected set; }
            public string SDPARAM { get; protected set; }
            public string Id { get; set; }
            public List<StructuredDataParameter> Parameters { get; set; }

            public StructuredDataElem() { }

            public StructuredDataElem(Byte[] sdBuffer)
            {
                RawBuffer = new byte[sdBuffer.Length];
                Array.Copy(sdBuffer, RawBuffer, sdBuffer.Length);
                RawData = Utf8Checker.GetString(sdBuffer, sdBuffer.Length).Trim();
                int i = 1;
                var sd_id_idx = i;
                int sd_id_len = 0;
                // Starting at index 1 skips '['; the ID ends at the space before the parameters,
                // or at the ']' of an ID with no parameters, like "[id]".
                while (ByteAt(sdBuffer, i) != ' ' && sdBuffer[i] != ']') { i++; sd_id_len++; }
                this.SDID = this.Id = Encoding.ASCII.GetString(sdBuffer, sd_id_idx, sd_id_len).Trim();

                // Steps over the space or ']' that ended the ID.
                i++;

                var param_idx = i;
                // SDPARAM is everything after the ID minus the trailing ']' ("" with no parameters).
                this.SDPARAM = param_idx < sdBuffer.Length ? Utf8Checker.GetString(ByteExtensions.GetByteRange(sdBuffer, param_idx, sdBuffer.Length - param_idx - 1)) : "";
                var s_idx = param_idx;
                // A quote ends a value when the next byte is a space or ']' and the previous byte
                // is neither a backslash nor '='; the '=' test keeps an opening quote followed by
                // a space, as in a=" x", from closing the value. For [id a="1" b="2"], param_idx
                // starts at 4, the quote at 8 yields bytes 4..8, a="1", and param_idx moves to 10,
                // past the space; the quote at 14 yields b="2".
                for (; i < sdBuffer.Length; i++)
                {
                    if (sdBuffer[i] == (byte)34)
                    {
                        if (i + 1 < sdBuffer.Length)
                        {
                            if ((sdBuffer[i + 1] == ' ' || sdBuffer[i + 1] == 93) && sdBuffer[i - 1] != '\\' && sdBuffer[i - 1] != '=')
                            {
                                // i moves onto the space or ']', so the parameter bytes end with
                                // the closing quote and the next parameter starts one byte further
                                // on.
                                s_idx = i = i + 1;
                                // process param
                                try
                                {
                                    var p = new StructuredDataParameter(ByteExtensions.GetByteRange(sdBuffer, param_idx, s_idx - param_idx));
                                    // Parameters stays null for an element with no complete
                                    // parameter.
                                    if (Parameters == null) { Parameters = new List<StructuredDataParameter>(); }
                                    Parameters.Add(p);
                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                                s_idx = param_idx = i + 1;
                            }
                        }
                        else
                        {
                            // last char, process remaining param
                            try
                            {
                                // Reached only when the buffer's final byte is a quote, that is an
                                // element without its closing ']'; the parameter runs through that
                                // quote.
                                var p = new StructuredDataParameter(ByteExtensions.GetByteRange(sdBuffer, param_idx, i - param_idx + 1));
                                if (Parameters == null) { Parameters = new List<StructuredDataParameter>(); }
                                Parameters.Add(p);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                            s_idx = param_idx = i + 1;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the element's trimmed raw text, brackets included.
            /// </summary>
            public override string ToString()
            {
                return RawData;
            }

            /// <summary>
            /// One name="value" pair as cut by StructuredDataElem, quotes included.
            /// </summary>
            public class StructuredDataParameter
            {
                public byte[] RawBuffer { get; protected set; }
                public string RawParam { get; protected set; }
                public string PARAMNAME { get; protected set; }
                public string PARAMVALUE { get; protected set; }
                public string Name { get; set; }
                public string Value { get; set; }
                public StructuredDataParameter() { }
                public StructuredDataParameter(Byte[] paramBuffer)
                {
                    RawBuffer = new byte[paramBuffer.Length];
                    Array.Copy(paramBuffer, RawBuffer, paramBuffer.Length);
                    RawParam = Utf8Checker.GetString(paramBuffer, paramBuffer.Length).Trim();
                    int i = 0;
                    var param_name_idx = i;
                    int param_name_len = 0;
                    // The name is everything before the first '='; with no '=' ByteAt throws
                    // FormatException.
                    while (ByteAt(paramBuffer, i) != '=') { i++; param_name_len++; }
                    this.PARAMNAME = this.Name = Encoding.ASCII.GetString(paramBuffer, param_name_idx, param_name_len).Trim();
                    // The two increments skip '=' and the opening quote; the second byte is
                    // skipped without checking that it is a quote.
                    i++;
                    i++;
                    var param_value_idx = i;
                    // A pair that ends right after '=' or its opening quote has no value bytes and
                    // is rejected, while a="" yields an empty value.
                    if (param_value_idx >= paramBuffer.Length) throw new FormatException(string.Format("wrong buffer format, unexpected end of buffer in: {0}", Utf8Checker.GetString(paramBuffer)));
                    // The length drops the final byte, the closing quote, so Value holds the text
                    // between the quotes with escapes left in place ("" for an empty value).
                    int param_value_len = paramBuffer.Length - param_value_idx - 1;
                    this.PARAMVALUE = this.Value = param_value_len > 0 ? Utf8Checker.GetString(ByteExtensions.GetByteRange(paramBuffer, param_value_idx, param_value_len)) : "";
                }
                /// <summary>
                /// Returns the pair's trimmed raw text, quotes included.
                /// </summary>
                public override string ToString()
                {
                    return RawParam;
                }
            }
        }
    }
}
