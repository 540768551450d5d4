using System;
using System.Xml;
using SeldeTec.Utility;

namespace SeldeTec.FeedCore.Readers
{
    /// <summary>
    /// Class provides methods for parsing well-formed feeds and returning them as the Feed object.
    /// </summary>
    public static class FeedReader
    {
        /// <summary>
        /// Parse the feed at the given URI. 
        /// </summary>
        /// <param name="feedLocation"></param>
        /// <returns></returns>
        public static Channel Read(Uri feedLocation)
        {
            // Only the local path of the URI is opened, so the feed must be a file; external
            // entity resolution is turned off.
            using (XmlTextReader reader = new XmlTextReader(feedLocation.LocalPath))
            {
                reader.XmlResolver = null;
                return Read(reader);
            }
        }

        /// <summary>
        /// Parse a feed from a reader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static Channel Read(XmlReader reader)
        {
            Channel result = null;
            // Only depth-0 elements pick a format; an unknown root element throws immediately.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == 0)
                {
                    switch (reader.LocalName.ToLower())
                    {
                        case "rss":
                            result = Rss2.Read(reader);
                            break;
                        case "rdf":
                            result = Rdf.Read(reader);
                            break;
                        case "feed":
                            result = Atom.Read(reader);
                            break;
                        default:
                            throw new ParseException("Unknown feed format.");
                    }
                }
            }

            if (result == null)
            {
                throw new ParseException("Unknown feed format.");
            }

            // A channel without a title is rejected whatever the format.
            if (result.Title == null)
            {
                throw new ParseException("Channel title was missing in feed.");
            }

            // If there is a time for every and each article, use those. Otherwise assign the same time to all with a progressive increment.
            // the feed PublicationDate may not exist
            if (result.PublicationDate == null)
                result.PublicationDate = result.LastBuildDate;

            if (result.PublicationDate != null)
            {
                DateTime itemDate = result.PublicationDate.Value;
                // Items without dates get the channel date plus one second each, in list order;
                // example: a channel date of 10:00:00 and three undated items gives 10:00:00,
                // 10:00:01 and 10:00:02.
                for (int i = 0; i < result.Items.Count; ++i)
                {
                    if (result.Items[i].PublicationDate == null)
                    {
                        result.Items[i].PublicationDate = itemDate;
                        itemDate += TimeSpan.FromSeconds(1);
                    }
                }
            }

            return result;
        }
    }
}
