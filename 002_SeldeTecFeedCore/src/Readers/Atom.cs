/*
 * Parses an Atom feed from an XmlReader into a Channel, walking the stream forward once. Read
 * handles the feed's direct children and hands author, text construct, link and entry elements to
 * helpers. Helpers that read element content leave the reader on the following node, so the caller
 * re-examines that node instead of calling Read again. Namespaces are matched by reference against
 * strings atomized in the reader's NameTable, and the purl.org namespace is accepted wherever the
 * Atom one is. Entries get a Guid identifier hashed from their id or link, and any failure
 * surfaces as a ParseException.
 */
using System;
using SeldeTec.Utility;
using System.Xml;
using System.Text.RegularExpressions;
using System.Web;
using SeldeTec.Utility.Security;

namespace SeldeTec.FeedCore.Readers
{
    static class Atom
    {
        #region NamespaceRefs class
        /// <summary>
        /// Holds the Atom namespace strings atomized for one reader, so namespace checks are
        /// reference comparisons rather than string comparisons.
        /// </summary>
        class NamespaceRefs
        {
            public readonly string Base;
            readonly string Base2;
            XmlReader _xmlReader;

            public NamespaceRefs(XmlReader xmlReader)
            {
                Base = xmlReader.NameTable.Add(BaseUri);
                Base2 = xmlReader.NameTable.Add(BaseUri2);
                _xmlReader = xmlReader;
            }

            // compare by reference because NameTable is an atomized string table
            public bool CurrentNamespaceIs(string namespaceRef)
            {
                // Asking for Base also matches the purl.org namespace, so callers checking for
                // Atom accept both without a second test. Any other reference must match exactly.
                if (namespaceRef == this.Base
                    &&
                    object.ReferenceEquals(_xmlReader.NamespaceURI, Base2))
                {
                    return true;
                }

                return object.ReferenceEquals(_xmlReader.NamespaceURI, namespaceRef);
            }
            static string BaseUri = "http://www.w3.org/2005/Atom";
            // N.B. although purl.org isn't a root Atom namespace,
            // it is used widely and therefore supported here
            static string BaseUri2 = "http://purl.org/atom/ns#";
        } 
        #endregion

        #region CastTo
        /// <summary>
        /// Target form for a text construct: Xhtml keeps markup, while Text yields plain text.
        /// </summary>
        enum CastTo
        {
            Xhtml,
            Text,
        }
        #endregion

        #region ContentType
        /// <summary>
        /// Form in which a text construct arrives, taken from its type attribute; EscapedTextHtml
        /// stands for a type of text/html.
        /// </summary>
        enum ContentType
        {
            Xhtml,
            Html,
            Text,
            EscapedTextHtml,
        }
        #endregion

        #region Read
        public static Channel Read(XmlReader reader)
        {
            Channel channel = new Channel();
            try
            {
                // The namespaces must be atomized in this reader's NameTable before reading
                // starts, so that the later reference comparisons can succeed.
                NamespaceRefs namespaces = new NamespaceRefs(reader);

                // One encoder serves every entry and is disposed when reading ends, so it is only
                // used inside this block.
                using (StringToGuidEncoder encoder = new StringToGuidEncoder())
                {
                    bool read = reader.Read();
                    while (read)
                    {
                        if (reader.NodeType == XmlNodeType.Element
                            &&
                            namespaces.CurrentNamespaceIs(namespaces.Base))
                        {
                            // Only depth 1, the direct children of the root feed element, is
                            // handled here. Deeper nodes are either consumed by the helpers or
                            // passed over one Read at a time.
                            if (reader.Depth == 1)
                            {
                                // child elements of feed
                                switch (reader.LocalName.ToLower())
                                {
                                    // The title, author, updated, subtitle and entry cases consume
                                    // their whole element and leave the reader on the next node,
                                    // so they break without calling Read.
                                    case "title":
                                        {
                                            channel.Title = ReadRichContent(reader, namespaces, CastTo.Text);
                                            break;
                                        }
                                    case "author":
                                        {
                                            channel.Author = ReadAuthor(reader, namespaces);
                                            break;
                                        }
                                    case "updated":
                                        {
                                            // A later updated element overwrites an earlier one.
                                            channel.LastBuildDate = DateTimeEx.ParseIso8601(reader.ReadElementContentAsString());
                                            break;
                                        }
                                    case "link":
                                        {
                                            // GetAlternateLinkUri leaves the reader on an
                                            // attribute, so Read is needed afterwards. When
                                            // several link elements qualify, the last one wins.
                                            Uri uri = GetAlternateLinkUri(reader, namespaces);
                                            if (uri != null)
                                            {
                                                channel.Link = uri;
                                            }

                                            read = reader.Read();
                                            break;
                                        }
                                    case "subtitle":
                                        {
                                            // The subtitle keeps markup: plain text is wrapped
                                            // into XHTML, and markup types pass through as they
                                            // are.
                                            channel.Description = ReadRichContent(reader, namespaces, CastTo.Xhtml);
                                            break;
                                        }
                                    case "entry":
                                        {
                                            // ReadEntry drops entries that have neither an id nor
                                            // a usable link.
                                            ReadEntry(reader, encoder, channel, namespaces);
                                            break;
                                        }
                                    default:
                                        {
                                            read = reader.Read();
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                read = reader.Read();
                            }
                        }
                        else
                        {
                            read = reader.Read();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including the NotSupportedException for an unknown content type,
                // reaches the caller as a ParseException carrying the original exception.
                throw new ParseException(exception);
            }

            return channel;
        }
        #endregion

        #region GetAlternateLinkUri
        /// <summary>
        /// Prefers a link whose rel is alternate and otherwise accepts one with no rel at all; a
        /// link with any other rel yields null from both calls.
        /// </summary>
        static Uri GetAlternateLinkUri(XmlReader reader, NamespaceRefs namespaces)
        {
            Uri result = GetLinkUri(reader, namespaces, "alternate", false);
            if (result == null)
                result = GetLinkUri(reader, namespaces, null, false);

            return result;
        }
        #endregion

        #region GetLinkUri
        /// <summary>
        /// Overload for links that must be valid: a malformed href throws from the Uri constructor
        /// instead of returning null.
        /// </summary>
        static Uri GetLinkUri(XmlReader reader, NamespaceRefs namespaces, string type)
        {
            return GetLinkUri(reader, namespaces, type, true);
        }
        #endregion

        #region GetLinkUri
        /// <summary>
        /// Scans the attributes of the current link element and returns the href only when the rel
        /// test passes; the reader is left on an attribute, not on the element.
        /// </summary>
        static Uri GetLinkUri(XmlReader reader, NamespaceRefs namespaces, string type, bool mandatory)
        {
            string linkUri = null;
            // linkRecognised starts true only when no rel type is demanded, and each qualifying
            // rel attribute flips it. With type alternate, rel="alternate" flips false to true and
            // the href is returned. With type null, a missing rel keeps it true, while rel="self"
            // flips it to false and null comes back.
            bool linkRecognised = type == null;

            for (bool attribOk = reader.MoveToFirstAttribute();
                attribOk;
                attribOk = reader.MoveToNextAttribute())
            {
                // Attributes count when they are unprefixed or in the Atom namespace; attributes
                // from other namespaces are ignored.
                if (namespaces.CurrentNamespaceIs(namespaces.Base)
                    ||
                    string.IsNullOrEmpty(reader.NamespaceURI))
                {
                    if (reader.LocalName.ToLower() == "rel")
                    {
                        if (type == null || reader.Value.ToLower() == type)
                        {
                            linkRecognised = !linkRecognised;
                        }
                    }

                    if (reader.LocalName.ToLower() == "href")
                    {
                        linkUri = reader.Value;
                    }
                }
            }

            // A missing or empty href yields null even when the rel matched.
            if (!linkRecognised || string.IsNullOrEmpty(linkUri))
            {
                return null;
            }

            Uri uri;
            if (mandatory)
            {
                uri = new Uri(linkUri);
            }
            else
            {
                // Optional links must be absolute; a relative or malformed href leaves uri null.
                Uri.TryCreate(linkUri, UriKind.Absolute, out uri);
            }

            return uri;
        }
        #endregion

        #region ReadAuthor
        /// <summary>
        /// Returns the author's name, else the email, else the uri, each trimmed, and null when
        /// none of them has text.
        /// </summary>
        static string ReadAuthor(XmlReader reader, NamespaceRefs namespaces)
        {
            string name = null;
            string email = null;
            string uri = null;

            int authorTagDepth = reader.Depth;
            // exit on unmatched close author tag; a case that reads its element is already on
            // the next node, so it continues without reading again.
            bool readOk = reader.Read();
            while (readOk && reader.Depth > authorTagDepth)
            {
                if (namespaces.CurrentNamespaceIs(namespaces.Base)
                    &&
                    reader.IsStartElement())
                {
                    // Name, email and uri elements at any depth inside author are read; other
                    // nodes are passed over one Read at a time.
                    switch (reader.LocalName.ToLower())
                    {
                        case "name":
                            {
                                name = reader.ReadElementContentAsString().Trim();
                                continue;
                            }
                        case "email":
                            {
                                email = reader.ReadElementContentAsString().Trim();
                                continue;
                            }
                            case "uri":
                                {
                                    uri = reader.ReadElementContentAsString().Trim();
                                    continue;
                                }
                    }
                }
                readOk = reader.Read();
            }

            // preference order name, email address, uri
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            if (!string.IsNullOrEmpty(email))
            {
                return email;
            }

            if (!string.IsNullOrEmpty(uri))
            {
                return uri;
            }

            return null;
        }
        #endregion

        #region ReadEntry
        /// <summary>
        /// Reads one entry element into a Channel.Item and adds it to the channel. Only direct
        /// children of entry are inspected, and deeper nodes are passed over.
        /// </summary>
        static void ReadEntry(XmlReader reader, StringToGuidEncoder encoder, Channel channel, NamespaceRefs namespaces)
        {
            Channel.Item newItem = new Channel.Item();
            int entryTagDepth = reader.Depth;

            bool readOk = reader.Read();
            while (readOk && reader.Depth > entryTagDepth)
            {
                if (reader.Depth == entryTagDepth + 1
                    &&
                    reader.NodeType == XmlNodeType.Element)
                {
                    if (namespaces.CurrentNamespaceIs(namespaces.Base)
                        &&
                        reader.IsStartElement())
                    {
                        switch (reader.LocalName.ToLower())
                        {
                            case "title":
                                {
                                    newItem.Title = ReadRichContent(reader, namespaces, CastTo.Text);
                                    continue;
                                }
                            case "author":
                                {
                                    newItem.Author = ReadAuthor(reader, namespaces);
                                    continue;
                                }
                            case "link":
                                {
                                    // Same link rule as for the feed, alternate first and then a
                                    // link without rel; Read is needed because the helper leaves
                                    // the reader on an attribute.
                                    Uri uri = GetAlternateLinkUri(reader, namespaces);
                                    if (uri != null)
                                    {
                                        newItem.Link = uri;
                                    }

                                    readOk = reader.Read();
                                    continue;
                                }
                            case "id":
                                {
                                    // The encoder hashes the id text into the Guid that becomes
                                    // the item's identifier.
                                    newItem.UniqueIdentifier = encoder.Encode(reader.ReadElementContentAsString());
                                    continue;
                                }
                            case "created":
                            // Created or published only fills an empty date, while updated always
                            // overwrites it, so updated wins in either order. Published followed
                            // by updated keeps the updated value, and updated followed by
                            // published skips published.
                            case "published":
                                {
                                    if (!newItem.PublicationDate.HasValue)
                                    {
                                        newItem.PublicationDate = DateTimeEx.ParseIso8601(reader.ReadElementContentAsString());
                                    }
                                    else
                                    {
                                        // The content still has to be read so that the reader
                                        // moves past the element.
                                        reader.ReadElementContentAsString();
                                    }
                                    continue;
                                }
                            case "updated":
                                {
                                    newItem.PublicationDate = DateTimeEx.ParseIso8601(reader.ReadElementContentAsString());
                                    continue;
                                }
                            case "content":
                                {
                                    newItem.Description = ReadRichContent(reader, namespaces, CastTo.Xhtml);
                                    continue;
                                }
                            default:
                                {
                                    // For other Atom children, one Read moves into or past the
                                    // element, and continue re-tests that node without a second
                                    // Read.
                                    readOk = reader.Read();
                                    continue;
                                }
                        }
                    }
                }

                readOk = reader.Read();
            }

            // Without an id, the absolute URI of the link is hashed instead; an entry lacking both
            // is not added.
            if (newItem.UniqueIdentifier == Guid.Empty)
            {
                string uid;
                if (newItem.Link != null)
                {
                    uid = newItem.Link.AbsoluteUri;
                }
                else
                {
                    // must have one of these to make the feed work (needs a unique id)
                    return;
                }
                newItem.UniqueIdentifier = encoder.Encode(uid);
            }

            channel.Items.Add(newItem);
        }
        #endregion

        #region ReadRichContent
        /// <summary>
        /// Reads a text construct and converts it: Text to Xhtml wraps plain text in a root, Xhtml
        /// or Html to Text strips markup. A missing type attribute means text.
        /// </summary>
        static string ReadRichContent(XmlReader reader, NamespaceRefs namespaces, CastTo castTo)
        {
            // Default used when no type attribute is present.
            ContentType type = ContentType.Text;

            // Only the first type attribute found is used, because of the break after the switch.
            // An unrecognised value throws NotSupportedException, which Read turns into a
            // ParseException.
            for (bool attribOk = reader.MoveToFirstAttribute();
                attribOk;
                attribOk = reader.MoveToNextAttribute())
            {
                if (namespaces.CurrentNamespaceIs(namespaces.Base)
                    ||
                    string.IsNullOrEmpty(reader.NamespaceURI))
                {
                    if (reader.LocalName.ToLower() == "type")
                    {
                        string typeString = reader.Value.ToLower();
                        switch (typeString)
                        {
                            case "text/html":
                                {
                                    type = ContentType.EscapedTextHtml;
                                    break;
                                }
                            case "text":
                                {
                                    type = ContentType.Text;
                                    break;
                                }
                            case "html":
                                {
                                    type = ContentType.Html;
                                    break;
                                }
                            case "application/xhtml+xml":
                            case "xhtml":
                                {
                                    type = ContentType.Xhtml;
                                    break;
                                }
                            default:
                                {
                                    throw new NotSupportedException(string.Format("Unknown content type '{0}'", typeString));
                                }
                        }
                        break;
                    }
                }
            }

            // Returns from the last attribute to the element, which the content reads below
            // require.
            reader.MoveToElement();

            // get content as string
            string content;
            switch (type)
            {
                // Text/html content is read as a string and passed through the string overload of
                // Util.ReadElementContent.
                case ContentType.EscapedTextHtml:
                    {
                        content = DecodeHtmlContent(reader.ReadElementContentAsString());
                        break;
                    }
                case ContentType.Text:
                    {
                        content = reader.ReadElementContentAsString();
                        break;
                    }
                case ContentType.Xhtml:
                    {
                        // ReadInnerXml returns the element's children as XML text, so any wrapping
                        // div element stays in the result.
                        content = reader.ReadInnerXml();
                        break;
                    }
                default:
                    {
                        // Html content lands here. Content that does not start with '<' is
                        // enclosed by EncloseRootlessXml, and empty content stays empty.
                        content = Util.ReadElementContent(reader);
                        if (content.Length > 0)
                        {
                            if (content[0] != '<')
                            {
                                content = Utility.EncloseRootlessXml(content);
                            }
                        }
                        break;
                    }
            }

            // and translate to the type required
            switch (castTo)
            {
                // Only plain text is wrapped for Xhtml; Html and escaped HTML content pass through
                // unchanged.
                case CastTo.Xhtml:
                    {
                        if (type == ContentType.Text)
                        {
                            content = Utility.EncloseRootlessXml(content);
                        }
                        break;
                    }
                case CastTo.Text:
                    {
                        if (type == ContentType.Xhtml)
                        {
                            content = Utility.XhtmlToText(content);
                        }
                        else if (type != ContentType.Text)
                        {
                            // Html need not be well-formed XML, so its tags are dropped and its
                            // entities decoded.
                            content = HttpUtility.HtmlDecode(Regex.Replace(content, "<[^>]*>", string.Empty));
                        }
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException();
                    }
            }

            return content;
        }
        #endregion

        #region DecodeHtmlContent
        static string DecodeHtmlContent(string content)
        {
            return Util.ReadElementContent(content);
        }
        #endregion
    }
}
