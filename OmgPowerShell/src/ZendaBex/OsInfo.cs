/*
 * Holds operating-system name and version strings read from an XML node and formats them as 'name
 * version'.
 */
using System;
using System.Management.Automation;

namespace ZendaBex
{
    public class OsInfo
    {
        public string VersionName { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }

        public OsInfo() { }
        public OsInfo(System.Xml.XmlNode node)
        {
            // A null node leaves all three properties null.
            if (node != null)
            {
                this.VersionName = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "versionName");
                this.Version = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "version");
                this.Name = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "name");
            }
        }

        public override string ToString()
        {
            // Name 'X' and Version '2.1' render as 'X 2.1'; VersionName is not shown.
            return string.Format("{0} {1}", this.Name, this.Version);
        }
    }
}
