using System;
using System.Linq;
using System.Text;


namespace BrareMex.Syslog.syslog_cs.Model
{
    /// <summary>
    /// class for holding a syslog message
    /// </summary>
    public static class SyslogMessage
    {
        /// <summary>
        /// Detect RFC Type of syslog message
        /// </summary>
        /// <param name="syslogBytes">buffered message</param>
        /// <param name="throwException">if TRUE throw exception on error, if FALSE return SyslogMessageType.INVALID</param>
        /// <returns>Syslog RFC Type in enumeration</returns>
        public static SyslogMessageType DetectRfcType(byte[] syslogBuffer, bool throwException = false)
        {
            // Any failure below, including index overruns while scanning digits, lands in the
            // catch, so without throwException the caller only sees INVALID.
            try
            {
                // rfc3164 detection
                if (syslogBuffer == null)
                    throw new ArgumentNullException("syslogBuffer");
                // Three bytes is the shortest possible header, e.g. "<0>".
                if (syslogBuffer.Length < 3)
                    throw new ArgumentException($"buffer too short {syslogBuffer.Length}", "syslogBuffer");
                if (syslogBuffer.Length > 2048)
                    throw new ArgumentException($"buffer too long {syslogBuffer.Length}", "syslogBuffer");

                // get syslog buffer
                if (syslogBuffer[0] != 0x3c)
                    throw new FormatException($"wrong buffer format, missing '<' in: {Utf8Checker.GetString(syslogBuffer)}");

                // read prio
                int i = 1;
                // Room for three priority digits. A fourth digit indexes past this array, and
                // digits running to the buffer end index past the buffer. Both end in the catch.
                byte[] syslogPrioByte = new byte[3];
                int j = 0;
                while (Char.IsDigit(Convert.ToChar(syslogBuffer[i])))
                {
                    syslogPrioByte[j] = syslogBuffer[i];
                    j++;
                    i++;
                }
                if (syslogBuffer[i] != 0x3e)
                    throw new FormatException($"wrong buffer format, missing '>' in: {Utf8Checker.GetString(syslogBuffer)}");

                // handle syslog prio
                string syslogPrioStr = Encoding.ASCII.GetString(syslogPrioByte).Trim('\0');
                byte[] syslogPrioBytes = BitConverter.GetBytes(UInt32.Parse(syslogPrioStr));
                UInt16 slice1 = ByteExtensions.ToUInt16BigEndian(ByteExtensions.ToByteArray(syslogPrioBytes.GetBits(0, 5), 2), 0); // first 5 bits
                UInt16 slice2 = ByteExtensions.ToUInt16BigEndian(ByteExtensions.ToByteArray(syslogPrioBytes.GetBits(5, 3), 2), 0); // last 3 bits

                // increment pos
                i++;

                // rfc5424 detection
                string syslogPrio = Encoding.ASCII.GetString(syslogBuffer, 0, i).Trim();
                // Digits directly after '>' are the RFC 5424 version, e.g. "<34>1 2003-..." gives
                // "1".
                int pos = i;
                int counts = 0;
                while (Char.IsDigit(Convert.ToChar(syslogBuffer[i])))
                {
                    i++;
                    counts++;
                }
                string rfc5424Detect = Encoding.ASCII.GetString(syslogBuffer, pos, counts);

                // RFC 5424
                if (syslogBuffer[i] == 0x20 && string.IsNullOrWhiteSpace(rfc5424Detect) == false)
                {
                    // Only digits reach here, so parsing fails just on overflow, e.g. "70000",
                    // which makes the message invalid.
                    UInt16 version = UInt16.Parse(rfc5424Detect);
                    return SyslogMessageType.RFC5424;
                }
                // RFC 3164
                else
                {
                    return SyslogMessageType.RFC3164_BSD;
                }
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw ex;
            }

            // buffer not read
            return SyslogMessageType.INVALID;
        }

        /// <summary>
        /// Detect RFC Type of syslog message
        /// </summary>
        /// <param name="message">buffered message</param>
        /// <param name="throwException">if TRUE throw exception on error, if FALSE return SyslogMessageType.INVALID</param>
        /// <returns>Syslog RFC Type in enumeration</returns>
        public static SyslogMessageType DetectRfcType(string message, bool throwException = false)
        {
            // The 2048 limit applies to the UTF-8 bytes, so multi-byte characters count more than
            // once. A null message throws from GetBytes before the try, whatever throwException
            // says.
            return DetectRfcType(Encoding.UTF8.GetBytes(message), throwException);
        }

        /// <summary>
        /// Create syslog message object from given byte array
        /// </summary>
        /// <param name="syslogBuffer">parse source</param>
        /// <returns>Syslog Message Object, null on error</returns>
        public static ISyslogMessage FromBytes(byte[] syslogBuffer, string sourceHost = null)
        {
            // get message type from bytes
            SyslogMessageType msgType = DetectRfcType(syslogBuffer, true);

            // handle syslog RFCs
            switch (msgType)
            {
                // Detection errors propagate from here because throwException is true. Only the
                // BSD parser receives sourceHost.
                case SyslogMessageType.RFC3164_BSD:
                    return new SyslogMessage_rfc3164(syslogBuffer, sourceHost);
                case SyslogMessageType.RFC5424:
                    return new SyslogMessage_rfc5424(syslogBuffer);
                default:
                    return null;
            }
        }
    }
}
