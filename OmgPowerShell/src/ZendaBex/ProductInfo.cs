/*
 * Holds product identification strings read from named values of an XML node and formats them into
 * a short product label.
 */
using System.Management.Automation;

namespace ZendaBex
{
    public class ProductInfo
    {
        public string LicenseName { get; set; }
        public string PartNo { get; set; }
        public string ProductCode { get; set; }
        public string Prefix { get; set; }
        public string Product { get; set; }

        public ProductInfo() { }
        public ProductInfo(System.Xml.XmlNode node)
        {
            // A null node leaves all five properties null, the same as the parameterless
            // constructor.
            if (node != null)
            {
                this.LicenseName = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "LicenseName");
                this.PartNo = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "PartNo");
                this.ProductCode = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "ProductCode");
                this.Prefix = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "Prefix");
                this.Product = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "Product");
            }
        }

        public override string ToString()
        {
            // Prefix and PartNo are joined with no space, so Product 'P', Prefix 'AB' and PartNo
            // '123' give 'P AB123'. LicenseName and ProductCode are not shown.
            return string.Format("{0} {1}{2}", this.Product, this.Prefix, this.PartNo);
        }
    }
}
