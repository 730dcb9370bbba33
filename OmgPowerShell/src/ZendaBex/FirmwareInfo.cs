/*
 * Reads firmware package details from an XML node. Under the node's packages child it looks for
 * four fixed tags, zenrilia, zenrilia-userfs, zenrilia-modules and zenrilia-utilities, in that
 * order. Each tag found becomes a PackageInfo holding the tag name plus its version and summary
 * text. Other children of packages are ignored, and ToString shows the first package as
 * Name=Version.
 */
using TalvoBex;
using System.Collections.Generic;
using System.Xml;

namespace ZendaBex
{
    public class FirmwareInfo
    {
        public class PackageInfo
        {
            public string Name { get; set; }
            public string Version { get; set; }
            public string Summary { get; set; }

            /// <summary>
            /// Leaves all properties null; only the XmlNode constructor reads values.
            /// </summary>
            public PackageInfo()
            {

            }

            /// <summary>
            /// Name comes from the element's own tag, such as zenrilia-userfs, not from a child. A
            /// null node leaves all three properties null.
            /// </summary>
            public PackageInfo(XmlNode node)
            {
                if(node != null)
                { 
                    Name = node.Name;
                    Version = SafeXml.InnerTextEmptyIfNull(node, "version");
                    Summary = SafeXml.InnerTextEmptyIfNull(node, "summary");
                }
            }

            /// <summary>
            /// Gives Name=Version, e.g. zenrilia=2.1 for a package named zenrilia at version 2.1.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}={1}", Name, Version);
            }
        }

        public List<PackageInfo> Packages { get; set; }

        /// <summary>
        /// Leaves Packages null; only the XmlNode constructor fills it.
        /// </summary>
        public FirmwareInfo()
        {

        }

        /// <summary>
        /// Packages stays null when node or its packages child is missing. It becomes an empty list
        /// when packages exists but holds none of the four tags.
        /// </summary>
        public FirmwareInfo(XmlNode node)
        {
            if (node != null)
            {
                XmlNode packagesNode = node.SelectSingleNode("packages");
                if (packagesNode != null)
                {
                    // A new object has no Packages yet, so the list is created here, and only once
                    // a packages element is found.
                    if (Packages == null)
                    {
                        Packages = new List<PackageInfo>();
                    }

                    // Each lookup matches only a direct child with exactly that tag, and the order
                    // of these lookups fixes the order of Packages.
                    XmlNode zenriliaNode = packagesNode.SelectSingleNode("zenrilia");
                    if (zenriliaNode != null)
                    {
                        Packages.Add(new PackageInfo(zenriliaNode));
                    }

                    XmlNode userfsNode = packagesNode.SelectSingleNode("zenrilia-userfs");
                    if (userfsNode != null)
                    {
                        Packages.Add(new PackageInfo(userfsNode));
                    }

                    XmlNode modulesNode = packagesNode.SelectSingleNode("zenrilia-modules");
                    if (modulesNode != null)
                    {
                        Packages.Add(new PackageInfo(modulesNode));
                    }

                    XmlNode utilitiesNode = packagesNode.SelectSingleNode("zenrilia-utilities");
                    if (utilitiesNode != null)
                    {
                        Packages.Add(new PackageInfo(utilitiesNode));
                    }

                }
            }
        }

        public override string ToString()
        {
            if (Packages != null && Packages.Count > 0)
            {
                // Shows the first package found, which is zenrilia whenever present; with no
                // packages it falls back to the type name.
                return string.Format("{0}", Packages[0]);
            }
            else
            {
                return base.ToString();
            }

        }
    }
}
