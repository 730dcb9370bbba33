/*
 * Holds one filesystem entry from the filesystem report as display strings, filled from named
 * values of an XML node and rendered by ToString as a one-line summary.
 */
using System.Management.Automation;

namespace ZendaBex
{
    public class FileSystemInfo
    {
        public string PercentUsed { get; set; }
        public string MountPoint { get; set; }
        public string FileSystem { get; set; }
        public string Used { get; set; }
        public string Available { get; set; }
        public string Size { get; set; }

        public FileSystemInfo() { }

        /// <summary>
        /// A null node leaves every property null, the same as the parameterless constructor.
        /// </summary>
        public FileSystemInfo(System.Xml.XmlNode node)
        {
            if (node != null)
            {
                this.PercentUsed = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "percentused");
                this.MountPoint = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "mountpoint");
                this.FileSystem = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "filessystem");
                this.Used = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "used");
                this.Available = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "available");
                this.Size = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "size");
            }
        }

        public override string ToString()
        {
            // Values are printed as given, with no unit conversion: '/', '1.2G', '40%', '3G',
            // '1.8G' produce "mount '/' uses 1.2G(40%) of 3G (1.8G available)".
            return string.Format("mount '{0}' uses {1}({2}) of {3} ({4} available)", 
                this.MountPoint, this.Used, this.PercentUsed, this.Size, this.Available);
        }
    }
}
