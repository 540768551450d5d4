/*
 * Parses an RSS 1.0 (RDF) feed into a Channel. Read moves to the channel element and takes channel
 * fields at depth 2. It hands each item element at depth 1 to ReadItem, and ReadItemsSequence
 * turns the items element's rdf:Seq into a map from item identifier to position. Item identifiers
 * are Guids hashed from absolute links, so Seq resources and item links give the same keys. After
 * reading, the items are sorted by that map, with unlisted items numbered after the count in
 * document order, and any failure surfaces as a ParseException.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility;
using System.Xml;
using SeldeTec.Utility.Security;

namespace SeldeTec.FeedCore.Readers
{
    static class Rdf
    {
        #region NamespaceRefs class
        /// <summary>
        /// Atomizes in the reader's NameTable the four namespaces this reader checks: RSS 1.0
        /// elements, Dublin Core, RDF syntax for Seq and li, and the content module.
        /// </summary>
        class NamespaceRefs
        {
            public readonly string DublinCore;
            public readonly string Base;
            public readonly string Syntax;
            public readonly string Content;
            XmlReader _xmlReader;

            public NamespaceRefs(XmlReader xmlReader)
            {
                DublinCore = xmlReader.NameTable.Add(DublinCoreUri);
                Base = xmlReader.NameTable.Add(BaseUri);
                Syntax = xmlReader.NameTable.Add(SyntaxUri);
                Content = xmlReader.NameTable.Add(contentUri);
                _xmlReader = xmlReader;
            }

            // compare by reference because NameTable is an atomized string table
            public bool CurrentNamespaceIs(string namespaceRef)
            {
                // Exact reference match only; unlike the Atom reader, no alternative namespace is
                // accepted.
                return Object.ReferenceEquals(_xmlReader.NamespaceURI, namespaceRef);
            }
            static string contentUri = "http://purl.org/rss/1.0/modules/content/";
            static string DublinCoreUri = "http://purl.org/dc/elements/1.1/";
            static string BaseUri = "http://purl.org/rss/1.0/";
            static string SyntaxUri = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        }
        #endregion

        #region Read
        public static Channel Read(XmlReader reader)
        {
            Channel channel = new Channel();
            try
            {
                NamespaceRefs namespaces = new NamespaceRefs(reader);

                // Reads forward to the first channel element in the RSS 1.0 namespace; a feed
                // without one fails with ParseException.
                if (!reader.ReadToFollowing("channel", namespaces.Base))
                {
                    throw new ParseException("Expecting channel element for rss 2.0 feed");
                }


                // Stays empty unless an items element is found; when it is empty, every item is
                // later ordered by document position alone.
                Dictionary<Guid, int> itemsSequence = new Dictionary<Guid, int>();
                using (StringToGuidEncoder stringEncoder = new StringToGuidEncoder())
                {
                    bool read = reader.Read();
                    while (read)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (namespaces.CurrentNamespaceIs(namespaces.Base))
                            {
                                // Depth 2 elements in this namespace are treated as channel
                                // fields, because item, image and textinput elements at depth 1
                                // are consumed whole.
                                switch (reader.Depth)
                                {
                                    case 2:
                                        {

                                            // The content-reading cases leave the reader on the
                                            // following node through Util.ReadElementContent, so
                                            // only the default case calls Read.
                                            switch (reader.LocalName.ToLower())
                                            {
                                                case "title":
                                                    {
                                                        channel.Title = Util.ReadElementContent(reader);
                                                        break;
                                                    }
                                                case "link":
                                                    {
                                                        string val = Util.ReadElementContent(reader).Trim();
                                                        if (val.Length > 0)
                                                        {
                                                            Uri uri = null;
                                                            if (!Uri.TryCreate(val, UriKind.Absolute, out uri))
                                                            {
                                                                Uri.TryCreate("http://" + val, UriKind.Absolute, out uri);
                                                            }
                                                            if (uri != null)
                                                            {
                                                                channel.Link = uri;
                                                            }
                                                        }
                                                        break;
                                                    }
                                                case "description":
                                                    {
                                                        channel.Description = Util.ReadElementContent(reader);
                                                        break;
                                                    }
                                                case "pubdate":
                                                    {
                                                        // Both channel dates are parsed as ISO 8601.
                                                        channel.PublicationDate = DateTimeEx.ParseIso8601(Util.ReadElementContent(reader));
                                                        break;
                                                    }
                                                case "lastbuilddate":
                                                    {
                                                        channel.LastBuildDate = DateTimeEx.ParseIso8601(Util.ReadElementContent(reader));
                                                        break;
                                                    }
                                                case "items":
                                                    {
                                                        // ReadItemsSequence leaves the reader at the end of
                                                        // the Seq, so the loop continues without an extra
                                                        // Read; a second items element replaces the earlier
                                                        // map.
                                                        itemsSequence = ReadItemsSequence(reader, stringEncoder, namespaces);
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        read = reader.Read();
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case 1:
                                        {
                                            // Items sit beside channel as direct children of the
                                            // root, so they are picked up here at depth 1.
                                            if (reader.LocalName.ToLower() == "item")
                                            {
                                                ReadItem(reader, stringEncoder, channel, namespaces);
                                            }
                                            else
                                            {
                                                // image, textinput: their title and link are not the channel's
                                                reader.Skip();
                                                // After Skip the reader already sits on the next
                                                // node, so the loop continues unless the document
                                                // has ended.
                                                read = !reader.EOF;
                                            }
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
                                // Outside the RSS 1.0 namespace only dc:creator is used, and the
                                // last one seen becomes the channel author.
                                if (namespaces.CurrentNamespaceIs(namespaces.DublinCore))
                                {
                                    if (reader.LocalName.ToLower() == "creator")
                                    {
                                        // already on the next node
                                        channel.Author = Util.ReadElementContent(reader);
                                        continue;
                                    }

                                }
                                read = reader.Read();
                            }
                        }
                        else
                        {
                            read = reader.Read();
                        }
                    }
                }

                // Items missing from the Seq are numbered from Items.Count upward in document
                // order. For example, with a Seq listing B then A (positions 0 and 1) and items
                // read as A, B, C, item C gets 3 + 0 = 3 and the sort yields B, A, C.
                int idx = 0;
                foreach (Channel.Item itm in channel.Items)
                {
                    if (!itemsSequence.ContainsKey(itm.UniqueIdentifier))
                        itemsSequence[itm.UniqueIdentifier] = channel.Items.Count + idx++;
                }

                // The comparison subtracts positions; every item has an entry by this point, so
                // the lookups cannot miss.
                channel.Items.Sort(
                    (Channel.Item x, Channel.Item y) =>
                    {
                        int idx1 = itemsSequence[x.UniqueIdentifier];
                        int idx2 = itemsSequence[y.UniqueIdentifier];

                        return idx1 - idx2;
                    }
                );
            }
            catch (Exception exception)
            {
                throw new ParseException(exception);
            }

            return channel;
        }
        #endregion

        #region ReadItemsSequence
        /// <summary>
        /// Maps each rdf:li resource in the first following rdf:Seq to its position. Resources that
        /// are missing or not absolute URIs are left out, and the map stays empty when no Seq is
        /// found.
        /// </summary>
        static Dictionary<Guid, int> ReadItemsSequence(XmlReader reader, StringToGuidEncoder stringEncoder, NamespaceRefs rdfNamespaces)
        {
            Dictionary<Guid, int> result = new Dictionary<Guid, int>();

            if (reader.ReadToFollowing("Seq", rdfNamespaces.Syntax))
            {
                int seqTagDepth = reader.Depth;

                // exit on unmatched close Seq tag
                for (bool readOk = reader.Read();
                    readOk && reader.Depth > seqTagDepth;
                    readOk = reader.Read())
                {
                    // Only direct li children of the Seq count; nested nodes are passed over.
                    if (reader.Depth == seqTagDepth + 1
                        &&
                        reader.NodeType == XmlNodeType.Element
                        &&
                        Object.ReferenceEquals(reader.NamespaceURI, rdfNamespaces.Syntax)
                        &&
                        reader.LocalName.ToLower() == "li")
                    {
                        // The resource attribute must be in the RDF syntax namespace; an
                        // unprefixed resource attribute returns null here and is ignored.
                        string uid = reader.GetAttribute("resource", rdfNamespaces.Syntax);
                        Uri resource;
                        if (uid != null && Uri.TryCreate(uid, UriKind.Absolute, out resource))
                        {
                            // Resources are hashed in the same absolute form as item links, so the
                            // two match. Duplicate resources keep their position but take the
                            // current count.
                            result[stringEncoder.Encode(resource.AbsoluteUri)] = result.Count;
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region ReadItem
        /// <summary>
        /// Reads one item element into a Channel.Item and adds it only when it has a title. Only
        /// direct children of item are inspected, and the reader ends on the first node at or above
        /// the item's depth.
        /// </summary>
        static void ReadItem(XmlReader reader, StringToGuidEncoder encoder, Channel channel, NamespaceRefs rdfNamespaces)
        {
            Channel.Item newItem = new Channel.Item();

            int itemTagDepth = reader.Depth;

            bool readOk = reader.Read();
            while (readOk && reader.Depth > itemTagDepth)
            {
                if (reader.Depth == itemTagDepth + 1 
                    &&
                    reader.NodeType == XmlNodeType.Element)
                {
                    if (rdfNamespaces.CurrentNamespaceIs(rdfNamespaces.Base))
                    {
                        switch (reader.LocalName.ToLower())
                        {
                            case "title":
                                {
                                    // The content-reading cases leave the reader on the next node,
                                    // so they continue without calling Read.
                                    newItem.Title = Util.ReadElementContent(reader);
                                    continue;
                                }
                            case "link":
                                {
                                    // A link without a scheme is taken as http, as for the
                                    // channel; one still malformed is left out.
                                    string link = Util.ReadElementContent(reader);
                                    // The identifier is hashed from the link's absolute form, the
                                    // same form ReadItemsSequence hashes, so the Seq positions
                                    // match this item.
                                    if (Uri.TryCreate(link, UriKind.Absolute, out newItem.Link) || Uri.TryCreate("http://" + link, UriKind.Absolute, out newItem.Link))
                                        newItem.UniqueIdentifier = encoder.Encode(newItem.Link.AbsoluteUri);
                                    continue;
                                }
                            case "description":
                                {
                                    newItem.Description = Util.ReadElementContent(reader);
                                    continue;
                                }
                            default:
                                {
                                    readOk = reader.Read();
                                    continue;
                                }
                        }
                    }
                    else if (rdfNamespaces.CurrentNamespaceIs(rdfNamespaces.DublinCore))
                    {
                        switch (reader.LocalName.ToLower())
                        {
                            case "creator":
                                {
                                    newItem.Author = Util.ReadElementContent(reader);
                                    continue;
                                }
                            case "subject":
                                {
                                    // Dc:subject sets the single Category, and the last one seen
                                    // wins.
                                    newItem.Category = Util.ReadElementContent(reader);
                                    continue;
                                }
                            case "date":
                                {
                                    // A later dc:date overwrites an earlier one; FeedReader.Read
                                    // gives items without a date a date taken from the channel.
                                    newItem.PublicationDate = DateTimeEx.ParseIso8601(Util.ReadElementContent(reader));
                                    continue;
                                }
                            default:
                                {
                                    readOk = reader.Read();
                                    continue;
                                }
                        }
                    }
                    else
                    {
                        // Content:encoded is read in place and can replace the description, so
                        // whichever comes later wins: description, or a non-blank encoded value.
                        if (rdfNamespaces.CurrentNamespaceIs(rdfNamespaces.Content))
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName.ToLower() == "encoded")
                            {
                                // Takes the first content node inside content:encoded, past any
                                // whitespace, as its value; an empty element or a blank value
                                // leaves the description unchanged. Its end tag is passed over.
                                if (!reader.IsEmptyElement && reader.Read())	// read the value
                                {
                                    reader.MoveToContent();
                                    string value = reader.Value;
                                    if (value != null)
                                    {
                                        value = value.Trim();
                                        if (value.Length > 0)
                                        {
                                            newItem.Description = value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                readOk = reader.Read();
            }

            // Items without a title are dropped altogether.
            if (newItem.Title != null)
            {
                // Fallback identifiers are, in order: the link's absolute URI, then the channel
                // link joined with the title, then the title alone. The channel link used is
                // whatever was read before this item.
                if (newItem.UniqueIdentifier == Guid.Empty)
                {
                    string uid;
                    if (newItem.Link == null)
                    {
                        if (channel.Link == null)
                        {
                            uid = newItem.Title;
                        }
                        else
                        {
                            uid = channel.Link.AbsoluteUri + newItem.Title;
                        }
                    }
                    else
                    {
                        uid = newItem.Link.AbsoluteUri;
                    }
                    newItem.UniqueIdentifier = encoder.Encode(uid);
                }
                channel.Items.Add(newItem);
            }
        } 
        #endregion
    }
}
