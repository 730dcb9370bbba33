/*
 * Reads firewall application and port settings from the attributes of an XML node into read-only
 * fields. A missing attribute makes GetNamedItem return null, so construction throws
 * NullReferenceException.
 */
using System;
using System.Xml;

namespace TalvoBex
{
    /// <summary>
    /// Holds an application's name and whether its rule is inbound.
    /// </summary>
    public class FirewallApp
    {
        #region CONSTANTS
        private const string ROLEDEF_NAME = "name";
        private const string ROLEDEF_DIRECTION = "direction";
        private const string ROLEDEF_INBOUND = "inbound";
        #endregion

        #region DATA MEMBER
        public readonly string name;
        public readonly bool isInbound;

        #endregion

        // ------------------------------ CONSTRUCTOR ------------------------------
        #region HELPERS
        public FirewallApp(System.Xml.XmlNode node)
        {
            name = node.Attributes.GetNamedItem(ROLEDEF_NAME).Value;
            // The comparison ignores case, so "Inbound" gives true; any other value, including
            // "outbound", gives false.
            isInbound = ROLEDEF_INBOUND.Equals(node.Attributes.GetNamedItem(ROLEDEF_DIRECTION).Value, StringComparison.OrdinalIgnoreCase);
        }
        #endregion HELPERS
    }
    /// <summary>
    /// Holds a port number, its direction and whether it is TCP.
    /// </summary>
    public class FirewallPort
    {
        #region CONSTANTS
        private const string ROLEDEF_NUMBER = "number";
        private const string ROLEDEF_PROTOCOL = "protocol";
        private const string ROLEDEF_TCP = "tcp";
        private const string ROLEDEF_DIRECTION = "direction";
        private const string ROLEDEF_INBOUND = "inbound";
        #endregion

        #region DATA MEMBER
        public readonly int number;
        public readonly bool isInbound;
        public readonly bool isTCP;

        #endregion

        // ------------------------------ CONSTRUCTOR ------------------------------
        #region HELPERS
        public FirewallPort(System.Xml.XmlNode node)
        {
            // int.Parse throws FormatException for text such as "abc" and OverflowException for
            // values beyond the int range.
            number = int.Parse(node.Attributes.GetNamedItem(ROLEDEF_NUMBER).Value);
            isInbound = ROLEDEF_INBOUND.Equals(node.Attributes.GetNamedItem(ROLEDEF_DIRECTION).Value, StringComparison.OrdinalIgnoreCase);
            // Only "tcp", in any case, sets isTCP; "udp" or anything else leaves it false.
            isTCP = ROLEDEF_TCP.Equals(node.Attributes.GetNamedItem(ROLEDEF_PROTOCOL).Value, StringComparison.OrdinalIgnoreCase);
        }
        #endregion HELPERS
    }
}
