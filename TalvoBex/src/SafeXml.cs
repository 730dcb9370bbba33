/*
 * Returns the inner text of the first node an XPath selects, or an empty string when the node or
 * the match is null.
 */
using System.Xml;

namespace TalvoBex
{
	public static class SafeXml
	{
		public static string InnerTextEmptyIfNull(XmlNode node, string xpath)
		{
			if (node != null)
			{
				XmlNode n = node.SelectSingleNode(xpath);
				if (n != null)
				{
					string result = n.InnerText;
					if (result != null)
					{
						return result;
					}
				}
			}
			return string.Empty;
		}
	}
}
