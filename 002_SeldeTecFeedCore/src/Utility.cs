/*
 * Flattens an XHTML fragment to plain text: wrapping it in one div lets several top-level nodes
 * parse as a single document, and only text nodes are kept.
 */
using System.Text;
using System.Xml;
using System.IO;

namespace SeldeTec.FeedCore
{
	internal static class Utility
	{
		public static string EncloseRootlessXml(string s)
		{
			return "<div>" + s + "</div>";
		}

		public static string XhtmlToText(string xhtml)
		{
			xhtml = EncloseRootlessXml(xhtml);
			StringBuilder builder = new StringBuilder();
			XmlReader reader = new XmlTextReader(new StringReader(xhtml));
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Text)
				{
					builder.Append(reader.Value);
				}
			}
			return builder.ToString();
		}
	}
}
