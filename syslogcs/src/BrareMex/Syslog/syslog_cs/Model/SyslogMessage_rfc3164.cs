/*
 * Parses one BSD-style syslog datagram from raw bytes by walking a single index through the
 * buffer: the PRI number in angle brackets, a fixed 16-byte timestamp with a host name, then an
 * alphanumeric tag and the remaining message. A copy of the buffer and its text are kept beside
 * the parts, and most header parts are stored twice, in an upper-case property and a settable
 * PascalCase twin. When no timestamp parses, the current time and the caller's sourceHost take its
 * place and everything after PRI becomes the message. Bad framing surfaces as ArgumentException or
 * FormatException from the constructor.
 */
using System;
using System.Linq;
using System.Text;

namespace BrareMex.Syslog.syslog_cs.Model
{
    using System.Globalization;

    public class SyslogMessage_rfc3164 : ISyslogMessage
    {
        public SyslogMessageType SyslogMsgType { get { return SyslogMessageType.RFC3164_BSD; } }
        public SyslogSeverity Severity { get; set; }
        public SyslogFacility Facility { get; set; }
        public byte[] RawBuffer { get; set; }
        public string RawMessage { get; set; }

        public string PRI { get; protected set; }
        public string PRIVAL { get; protected set; }
        public string HEADER { get; protected set; }
        public string TIMESTAMP { get; protected set; }
        public DateTime Date { get; set; }

        public string HOSTNAME { get; protected set; }
        public string HostName { get; set; }
        public string TAG { get; set; }
        public string Tag { get; set; }
        public string MSG { get; protected set; }
        public string Message { get; set; }

        /// <summary>
        /// Defaults that stay in place when a value is not parsed: Debug, local0 and
        /// DateTime.MinValue.
        /// </summary>
        public SyslogMessage_rfc3164()
        {
            this.Severity = SyslogSeverity.Debug;
            this.Facility = SyslogFacility.local0;
            this.Date = DateTime.MinValue;
        }

        public SyslogMessage_rfc3164(byte[] syslogBuffer, string sourceHost = null) : this()
        {
            if (syslogBuffer == null) throw new ArgumentNullException("syslogBuffer");
            // Accepts 22 to 1024 bytes; a null, shorter or longer buffer, or one not starting with
            // '<', is rejected before any parsing.
            if (syslogBuffer.Length < 22) throw new ArgumentException(string.Format("buffer too short  {0}", syslogBuffer.Length), "syslogBuffer");
            if (syslogBuffer.Length > 1024) throw new ArgumentException(string.Format("buffer too long  {0}", syslogBuffer.Length), "syslogBuffer");
            if (syslogBuffer[0] != '<') throw new FormatException(string.Format("wrong buffer format, missing '<' in: {0}", Utf8Checker.GetString(syslogBuffer)));

            RawBuffer = new byte[syslogBuffer.Length];
            Array.Copy(syslogBuffer, RawBuffer, syslogBuffer.Length);
            RawMessage = Utf8Checker.GetString(syslogBuffer, syslogBuffer.Length).Trim(new char[] { '\0' });

            int i = 1;
            byte[] PRIVAL = new byte[3];
            int j = 0;
            // Reads at most three digits after '<', and ByteAt turns running off the end into a
            // FormatException. No digits, as in "<>", leaves PRIVAL empty after the NUL trim, so
            // UInt32.Parse below throws.
            while (char.IsDigit(Convert.ToChar(ByteAt(syslogBuffer, i))))
            {
                if (j >= PRIVAL.Length) throw new FormatException(string.Format("wrong buffer format, PRIVAL too long in: {0}", Utf8Checker.GetString(syslogBuffer)));
                PRIVAL[j] = syslogBuffer[i];
                j++;
                i++;
            }
            if (ByteAt(syslogBuffer, i) != '>') throw new FormatException(string.Format("wrong buffer format, missing '>' in: {0}", Utf8Checker.GetString(syslogBuffer)));
            // PRI spans '<' through '>' inclusive, e.g. "<13>" for PRIVAL "13".
            this.PRI = Encoding.ASCII.GetString(syslogBuffer, 0, i + 1).Trim(new char[] { '\0' });
            this.PRIVAL = Encoding.ASCII.GetString(PRIVAL).Trim(new char[] { '\0' });

            // Facility and severity both come from the numeric PRIVAL through the ByteExtensions
            // bit helpers and are then cast to the enums with no range check.
            ushort facility = ByteExtensions.ToUInt16BigEndian(ByteExtensions.ToByteArray(ByteExtensions.GetBits(BitConverter.GetBytes(UInt32.Parse(this.PRIVAL)), 0, 5), 2), 0);
            ushort severity = ByteExtensions.ToUInt16BigEndian(ByteExtensions.ToByteArray(ByteExtensions.GetBits(BitConverter.GetBytes(UInt32.Parse(this.PRIVAL)), 5, 3), 2), 0);
            Facility = (SyslogFacility)facility;
            Severity = (SyslogSeverity)severity;
            // i now points just past '>', where the 16-byte timestamp field begins.
            i++;

            DateTime result = DateTime.MinValue;
            // Sixteen bytes cover month, day, time and the space after them, e.g. "Feb  5 17:32:18
            // "; after i += 16 the index sits on the host name, which runs to the next space and
            // throws through ByteAt if none follows. The second pattern covers a day padded with
            // an extra space.
            if (DateTime.TryParseExact(Encoding.ASCII.GetString(syslogBuffer, i, 16).Trim(), "MMM d HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                Date = result;
                this.TIMESTAMP = Encoding.ASCII.GetString(syslogBuffer, i, 16).Trim();
                i += 16;
                int index = i;
                int hlen = 0;
                while (ByteAt(syslogBuffer, i) != ' ') { i++; hlen++; }
                this.HOSTNAME = this.HostName = Encoding.ASCII.GetString(syslogBuffer, index, hlen).Trim();
                i++;    // skip the space after the host name
            }
            else if (DateTime.TryParseExact(Encoding.ASCII.GetString(syslogBuffer, i, 16).Trim(), "MMM  d HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                Date = result;
                this.TIMESTAMP = Encoding.ASCII.GetString(syslogBuffer, i, 16).Trim();
                i += 16;
                int index = i;
                int hlen = 0;
                while (ByteAt(syslogBuffer, i) != ' ') { i++; hlen++; }
                this.HOSTNAME = this.HostName = Encoding.ASCII.GetString(syslogBuffer, index, hlen).Trim();
                i++;    // skip the space after the host name
            }
            else
            {
                // No timestamp: i is not advanced, so no host name is read from the buffer and
                // both MSG and the tag search start right after '>'.
                Date = DateTime.Now;
                this.TIMESTAMP = Date.ToString("MMM d HH:mm:ss", CultureInfo.InvariantCulture);
                this.HOSTNAME = this.HostName = sourceHost;
            }

            // In the fallback branch HostName is whatever sourceHost was, possibly null, which
            // leaves the header ending in a space.
            HEADER = string.Format("{0} {1}", TIMESTAMP, HostName);

            MSG = Utf8Checker.GetString(ByteExtensions.GetByteRange(syslogBuffer, i, syslogBuffer.Length - i))
                .Trim(new char[] { '\0' });

            // now, try to parse the rest of the string
            int tlen = 0;
            // The tag is the run of letters and digits at i; for "app: hi" it is "app", one byte
            // (the ':') is then skipped, and Message becomes " hi", keeping the leading space
            // because only NULs are trimmed. MSG above still holds the whole text including the
            // tag.
            this.TAG = this.Tag = "";
            while (i < syslogBuffer.Length && char.IsLetterOrDigit(Convert.ToChar(syslogBuffer[i])))
            {
                this.TAG = this.Tag = string.Concat(Tag, Convert.ToChar(syslogBuffer[i]).ToString()); i++; tlen++;
            }
            // More than 32 tag characters is rejected, after they have all been read.
            if (tlen > 32) throw new FormatException(string.Format("syslog message tag exceeds max len of 32 ({0})", tlen));
            if (!string.IsNullOrWhiteSpace(TAG) && i < syslogBuffer.Length)
            {
                i++;  // move from index(MSG) to index(CONTENT) position
            }
            this.Message = Utf8Checker.GetString(ByteExtensions.GetByteRange(syslogBuffer, i, syslogBuffer.Length - i))
                .Trim(new char[] { '\0' });
        }

        public static SyslogMessage_rfc3164 FromBytes(byte[] syslogBuffer, string sourceHost)
        {
            return new SyslogMessage_rfc3164(syslogBuffer, sourceHost);
        }

        /// <summary>
        /// Bounds-checked read used by the parsing loops, so a truncated message fails as
        /// FormatException with the buffer's text rather than IndexOutOfRangeException.
        /// </summary>
        private static byte ByteAt(byte[] buffer, int index)
        {
            if (index >= buffer.Length) throw new FormatException(string.Format("wrong buffer format, unexpected end of buffer in: {0}", Utf8Checker.GetString(buffer)));
            return buffer[index];
        }

        public override string ToString()
        {
            // Returns the received text with NULs trimmed, not a message rebuilt from the parts.
            return RawMessage;
        }
    }
}
