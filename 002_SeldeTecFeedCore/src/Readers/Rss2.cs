/*
 * Parses an RSS 2.0 document into a Channel. Read finds the first channel element and walks its
 * direct children. It hands each item element to ReadItemInformation, which fills a Channel.Item
 * from the item's children and from three extension namespaces. Both methods use
 * Util.ReadElementContent to unwrap leading CDATA and HTML-decode text. One StringToGuidEncoder
 * per Read call gives every kept item its Guid. Exceptions inside the parse leave Read as a
 * ParseException.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;

namespace SeldeTec.FeedCore.Readers
{
	internal static class Rss2
	{
		/// <summary>
		/// Holds the namespace URIs atomized in the reader's name table, so namespace tests can
		/// compare references instead of characters.
		/// </summary>
		private class NamespaceRefs
		{
			public readonly string Digg;
			public readonly string ContentUri;
			public readonly string DublinCoreElementSet;

			private XmlReader _xmlReader;

			public NamespaceRefs(XmlReader xmlReader)
			{
				Digg = xmlReader.NameTable.Add(_digg);
				ContentUri = xmlReader.NameTable.Add(_contentUri);
				DublinCoreElementSet = xmlReader.NameTable.Add(_dublinCoreElementSet);
				_xmlReader = xmlReader;
			}

			/// <summary>
			/// Reference comparison holds only for strings from this reader's name table, which is
			/// why the fields come from NameTable.Add.
			/// </summary>
			public bool CurrentNamespaceIs(string namespaceRef)
			{
				if (namespaceRef == ContentUri && object.ReferenceEquals(_xmlReader.NamespaceURI, ContentUri))
				{
					return true;
				}
				if (namespaceRef == DublinCoreElementSet && object.ReferenceEquals(_xmlReader.NamespaceURI, DublinCoreElementSet))
				{
					return true;
				}
				return object.ReferenceEquals(_xmlReader.NamespaceURI, namespaceRef);
			}

			private static string _digg = "http://digg.com/docs/diggrss/";
			private static string _contentUri = "http://purl.org/rss/1.0/modules/content/";
			private static string _dublinCoreElementSet = "http://purl.org/dc/elements/1.1/";
		}

		public static Channel Read(XmlReader reader)
		{
			Channel channel = new Channel();

			NamespaceRefs namespaces = new NamespaceRefs(reader);

			try
			{
				// The depth test below assumes channel is a child of the root, so its children sit
				// at depth 2.
				if (!reader.ReadToFollowing("channel"))
				{
					throw new ParseException("Expecting channel element for rss 2.0 feed");
				}

				using (SeldeTec.Utility.Security.StringToGuidEncoder encoder = new SeldeTec.Utility.Security.StringToGuidEncoder())
				{
					bool hasContent = reader.Read();

					while (hasContent)
					{
						if (reader.Depth == 2 && reader.NodeType == XmlNodeType.Element)
						{
							string href;

							switch (reader.Name.ToLower())
							{
								case "title":
									channel.Title = Util.ReadElementContent(reader);
									break;
								case "link":
									// With an href attribute, Read only steps past the start tag;
									// otherwise the element text is read and the element consumed.
									href = reader.GetAttribute("href");
									if (String.IsNullOrEmpty(href))
									{
										href = reader.ReadElementContentAsString();
									}
									else
									{
										reader.Read();
									}
									// A link without a scheme is taken as http, as Rdf does.
									Uri link;
									if (!String.IsNullOrEmpty(href))
										channel.Link = Uri.TryCreate(href, UriKind.Absolute, out link) ? link : new Uri("http://" + href);
									break;
								case "author":
									channel.Author = Util.ReadElementContent(reader);
									break;
								case "description":
									channel.Description = Util.ReadElementContent(reader);
									break;
								case "pubdate":
									channel.PublicationDate = SeldeTec.Utility.DateTimeEx.ParseRfc822(Util.ReadElementContent(reader));
									break;
								case "lastbuilddate":
									channel.LastBuildDate = SeldeTec.Utility.DateTimeEx.ParseRfc822(Util.ReadElementContent(reader));
									break;
								// ReadItemInformation returns on the item's end tag or next node,
								// which the loop handles without another read.
								case "item":
									ReadItemInformation(reader, encoder, channel, namespaces);
									break;
								// The cases above consume their element and leave the reader on
								// the next node, so only unmatched elements read here; an extra
								// read would skip a sibling.
								default:
									hasContent = reader.Read();
									break;
							}
						}
						else
						{
							hasContent = reader.Read();
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new ParseException(e);
			}

			return channel;
		}

		/// <summary>
		/// Reads from the item start tag until the first node no deeper than the item, then adds
		/// the item to channel.Items only if it has a title.
		/// </summary>
		private static void ReadItemInformation(XmlReader reader, SeldeTec.Utility.Security.StringToGuidEncoder encoder, Channel channel, NamespaceRefs namespaces)
		{
			Channel.Item item = new Channel.Item();
			int itemDepth = reader.Depth;
			bool hasContent = reader.Read();
			while ((hasContent) && (reader.Depth > itemDepth))
			{
				if (reader.Depth == itemDepth + 1 && reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name.ToLower())
					{
						case "title":
							item.Title = Util.ReadElementContent(reader);
							break;
						case "link":
							// Relative links are ignored; a valid link replaces one taken from
							// guid, whichever element comes first.
							string href = reader.ReadElementContentAsString();

							Uri hrefUri;

							if (!String.IsNullOrEmpty(href) && Uri.TryCreate(href, UriKind.Absolute, out hrefUri))
							{
								item.Link = hrefUri;
							}
							break;
						case "author":
							item.Author = Util.ReadElementContent(reader);
							break;
						case "description":
							string description = Util.ReadElementContent(reader);

							// The first description is kept, but the content module's encoded
							// element replaces it wherever it appears.
							if (item.Description == null)
							{
								item.Description = description;
							}
							break;
						case "category":
							item.Category = Util.ReadElementContent(reader);
							break;
						case "pubdate":
							// A malformed date leaves PublicationDate unset; other exception types
							// still abort the whole parse.
							try
							{
								item.PublicationDate = SeldeTec.Utility.DateTimeEx.ParseRfc822(Util.ReadElementContent(reader));
							}
							catch (FormatException)
							{
							}
							break;
						case "guid":
							string guidString = Util.ReadElementContent(reader);

							Uri guidLink;

							// An absolute guid doubles as the link when none is set yet; its text
							// always becomes the identifier.
							if (Uri.TryCreate(guidString, UriKind.Absolute, out guidLink) && item.Link == null)
							{
								item.Link = guidLink;
							}

							item.UniqueIdentifier = encoder.Encode(guidString);
							break;
						default:
							if (namespaces.CurrentNamespaceIs(namespaces.ContentUri) && reader.LocalName.ToLower() == "encoded")
							{
								item.Description = Util.ReadElementContent(reader);
							}
							else if (namespaces.CurrentNamespaceIs(namespaces.DublinCoreElementSet) && reader.LocalName.ToLower() == "date")
							{
								try
								{
									item.PublicationDate = SeldeTec.Utility.DateTimeEx.ParseIso8601(Util.ReadElementContent(reader));
								}
								catch (Exception)
								{
								}
							}
							else if (namespaces.CurrentNamespaceIs(namespaces.Digg) && reader.LocalName.ToLower() == "category")
							{
								// The text was already HTML-decoded once, so this decodes again:
								// &amp;amp; becomes &.
								item.Category = HttpUtility.HtmlDecode(Util.ReadElementContent(reader));
							}
							// Reads one node ahead only when no extension element was consumed
							// above; a consumed one leaves the reader on the next node already.
							else
							{
								hasContent = reader.Read();
							}
							break;
					}
				}
				else
				{
					hasContent = reader.Read();
				}
			}

			if (item.Title != null)
			{
				// Without a guid, the seed is the item link, else the channel link's AbsoluteUri
				// with the title appended directly, else the title alone.
				if (item.UniqueIdentifier == Guid.Empty)
				{
					string identificationSeed;
					if (item.Link == null)
					{
						if (channel.Link == null)
						{
							identificationSeed = item.Title;
						}
						else
						{
							identificationSeed = channel.Link.AbsoluteUri + item.Title;
						}
					}
					else
					{
						identificationSeed = item.Link.AbsoluteUri;
					}
					item.UniqueIdentifier = encoder.Encode(identificationSeed);
				}

				channel.Items.Add(item);
			}
		}
	}

	internal static class Util
	{
		private const string _cdataStartTag = "<![CDATA[";
		private const string _cdataEndTag = "]]>";

		/// <summary>
		/// Unwraps CDATA sections at the start and appends their contents undecoded, then trims,
		/// HTML-decodes and appends the rest. Example: &lt;![CDATA[a &amp;amp; b]]&gt; has 21
		/// characters with the end tag at index 18. The 9 characters from index 9 give a &amp;amp;
		/// b unchanged, and the empty tail adds nothing.
		/// </summary>
		public static string ReadElementContent(string data)
		{
			StringBuilder builder = new StringBuilder();

			// Text of 12 characters or fewer, such as an empty CDATA section, is not unwrapped.
			while (data.Length > _cdataStartTag.Length + _cdataEndTag.Length && data.Substring(0, _cdataStartTag.Length) == _cdataStartTag)
			{
				int endIndex = data.IndexOf(_cdataEndTag);

				if (endIndex == -1)
				{
					// found an unterminated CDATA block, return the remaining data
					return data;
				}

				builder.Append(data.Substring(_cdataStartTag.Length, endIndex - _cdataStartTag.Length));
				data = data.Substring(endIndex + _cdataEndTag.Length, data.Length - (endIndex + _cdataEndTag.Length)).Trim();
			}
			string xml = HttpUtility.HtmlDecode(data);
			builder.Append(xml);
			return builder.ToString();
		}

		public static string ReadElementContent(XmlReader reader)
		{
			try
			{
				// ReadInnerXml returns child markup as text and moves past the element, so nested
				// tags survive as a string.
				string data = reader.ReadInnerXml().Trim();
				return ReadElementContent(data);
			}
			catch (XmlException)
			{
				// Steps past the malformed element and returns a placeholder so parsing continues;
				// if ReadElementString throws, that reaches the caller.
				reader.ReadElementString();
				return "** Broken Feed **";
			}
		}
	}
}
