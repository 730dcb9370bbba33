/*
 * Builds an object view of a network interface from an XML element, keeping every value as a
 * string. The NetworkInfo constructor uses the element's own name as the interface name and reads
 * its scalar fields from named children. It then walks the child elements, handing address entries
 * to AddressInfo and a link entry to LinkInfo. Each nested type reads its own fields from the node
 * it is given. The parameterless constructors leave every property null.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZendaBex {
	public class NetworkInfo {
		public string Name { get; set; }
		public string State { get; set; }
		public List<AddressInfo> Inet { get; set; }
		public LinkInfo Link { get; set; }
		public List<AddressInfo> Inet6 { get; set; }
		public string Available { get; set; }
		public string Mtu { get; set; }

		public NetworkInfo() {
		}

		/// <summary>
		/// A null node leaves every property null. Otherwise Inet and Inet6 stay null unless a
		/// child with a matching name appears, so callers must check them before use.
		/// </summary>
		public NetworkInfo(XmlNode node) {
			if (node != null) {
				this.Name = node.Name;
				State = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "state");
				Available = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "available");
				Mtu = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "mtu");
				
				foreach(XmlNode n in node) {
					if (n != null) {
						// The inet6 test must come first because "inet6" also contains "inet".
						// Swapping the branches would file IPv6 entries under Inet.
						if( n.Name.Contains("inet6")) {
							if (Inet6 == null) {
								Inet6 = new List<AddressInfo>();
							}
							// Only grandchildren whose names contain "id" become addresses, and
							// any other grandchildren are skipped.
							foreach(XmlNode c in n) {
								if (c != null && c.Name.Contains("id")) {
									Inet6.Add(new AddressInfo(c));
								}
							}
						} else if (n.Name.Contains("inet")) {
							if (Inet == null) {
								Inet = new List<AddressInfo>();
							}
							foreach (XmlNode c in n) {
								if (c != null && c.Name.Contains("id")) {
									Inet.Add(new AddressInfo(c));
								}
							}
						} else if (n.Name.Contains("link")) {
							// If several link children exist, each one replaces the previous one,
							// so the last one wins.
							Link = new LinkInfo(n);
						}
					}
				}
			}
		}

		public override string ToString() {
			return String.Format("NetworkInterface '{0}' state is {1} ", Name, State);
		}

		public class AddressInfo {
			public string IsIpV4 { get; set; }
			public string Broadcast { get; set; }
			public string Address { get; set; }
			public string Scope{ get; set; }
			public string Mask{ get; set; }
			public string MaskLength { get; set; }
			public string IpV4Mask { get; set; }


			public AddressInfo() {
			}

			public AddressInfo(XmlNode node) {
				if (node != null) {
					Broadcast = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "broadcast");
					IsIpV4 = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "isIpV4");
					Address = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "address");
					Scope = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "scope");
					Mask = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "mask");
					IpV4Mask = TalvoBex.SafeXml.InnerTextEmptyIfNull(node,"ipv4mask"); 
					MaskLength = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "masklength");
				}
			}

			public override string ToString() {
				return String.Format("{0}/{1}", Address, Mask);
			}
		}

		public class LinkInfo {
			public string MacAddress{ get; set; }
			public string Type{ get; set; }

			public LinkInfo() {}
			public LinkInfo(XmlNode node) {
				if (node != null) {
					MacAddress = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "macAddress");
					Type = TalvoBex.SafeXml.InnerTextEmptyIfNull(node, "type");
				}
			}

			public override string ToString() {
				return String.Format("{0} {1}", Type, MacAddress);
			}
		}
	}
}
