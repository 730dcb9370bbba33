/*
 * Reads hardware details from an XML node's host child: uuid, vendor and product as text, and the
 * processor child's family, manufacturer, version and frequency into a nested ProcessorInfo. A
 * missing host leaves everything null, and a missing processor leaves Processor null.
 */
using System.Xml;
using TalvoBex;

namespace ZendaBex
{
    public class HwInfo
    {
        public class ProcessorInfo
        {
            public string Family { get; set; }
            public string Manufacturer { get; set; }
            public string Version { get; set; }
            public string Frequency { get; set; }

            public ProcessorInfo()
            {
            }

            public ProcessorInfo(XmlNode node)
            {
                if (node != null)
                {
                    Family = SafeXml.InnerTextEmptyIfNull(node, "family");
                    Manufacturer = SafeXml.InnerTextEmptyIfNull(node, "manufacturer");
                    Version = SafeXml.InnerTextEmptyIfNull(node, "version");
                    Frequency = SafeXml.InnerTextEmptyIfNull(node, "frequency");
                }

            }

            /// <summary>
            /// Returns the type name from object's ToString, not any processor field.
            /// </summary>
            public override string ToString()
            {
                return base.ToString();
            }
        }

        public string Uuid { get; set; }
        public string Vendor { get; set; }
        public string Product { get; set; }
        public ProcessorInfo Processor { get; set; }

        public HwInfo()
        {
        }

        public HwInfo(XmlNode node)
        {
            if (node != null)
            {
                XmlNode hostNode = node.SelectSingleNode("host");
                if (hostNode != null)
                {
                    Uuid = SafeXml.InnerTextEmptyIfNull(hostNode, "uuid");
                    Vendor = SafeXml.InnerTextEmptyIfNull(hostNode, "vendor");
                    Product = SafeXml.InnerTextEmptyIfNull(hostNode, "product");

                    XmlNode processorNode = hostNode.SelectSingleNode("processor");
                    if (processorNode != null)
                    {
                        Processor = new ProcessorInfo(processorNode);
                    }
                }
            }
        }

        /// <summary>
        /// Shows only the product text; string.Format writes an empty string when Product is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", Product);
        }
    }
}
