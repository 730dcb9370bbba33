/*
 * Builds a composite system report from one XML root node by handing its hw, os, product, fw and
 * ip children to the matching info types. Each section is optional and stays null when its child
 * element is missing.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace ZendaBex
{
    public class SystemInfo
    {
        public HwInfo Hardware { get; set; }
        public OsInfo OperatingSystem { get; set; }
        public ProductInfo Product { get; set; }
        public FirmwareInfo Firmware { get; set; }
        public List<NetworkInfo> Network { get ; set; }
        
        public SystemInfo() { }

        public SystemInfo(System.Xml.XmlNode node)
        {
            if (node != null)
            {
                // SelectSingleNode takes the first child element with that name; the other
                // sections follow the same pattern.
                System.Xml.XmlNode hw = node.SelectSingleNode("hw");
                if (hw != null)
                {
                    this.Hardware = new HwInfo(hw);
                }

                System.Xml.XmlNode os = node.SelectSingleNode("os");
                if (os != null)
                {
                    this.OperatingSystem = new OsInfo(os);
                }

                System.Xml.XmlNode product = node.SelectSingleNode("product");
                if (product != null)
                {
                    this.Product = new ProductInfo(product);
                }

                System.Xml.XmlNode fw = node.SelectSingleNode("fw");
                if (fw != null)
                {
                    this.Firmware = new FirmwareInfo(fw);
                }

                System.Xml.XmlNode ip = node.SelectSingleNode("ip");
                if (ip != null)
                {
                    // An ip element with no children gives an empty list rather than null.
                    this.Network = new List<NetworkInfo>();

                    // Every child of the ip element becomes a NetworkInfo.
                    foreach (System.Xml.XmlNode iface in ip)
                    {
                        if (iface != null)
                        {
                            this.Network.Add(new NetworkInfo(iface));
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            // Falls back to object.ToString, so the result is the type name 'ZendaBex.SystemInfo'
            // and the sections must be read through the properties.
            return base.ToString();
        }
    }
}
