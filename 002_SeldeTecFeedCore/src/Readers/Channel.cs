/*
 * Plain data holders that the feed readers fill: Channel for feed-level fields and its Items, Item
 * for each entry. Nullable dates mark values the feed did not provide, and FeedReader.Read uses
 * the channel's PublicationDate or LastBuildDate to fill items that lack a date. ToString renders
 * a multi-line text dump, with item dumps indented under the channel.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SeldeTec.FeedCore.Readers
{
    public class Channel
    {
        public string Title;
        public string Author;
        public Uri Link;
        public Uri Image;
        public string Description;
        /// <summary>
        /// Null when the feed gave no date, in which case FeedReader.Read copies LastBuildDate
        /// here.
        /// </summary>
        public DateTime? PublicationDate = null;
        public DateTime? LastBuildDate = null;
        /// <summary>
        /// Items in the order the reader adds them; the RDF reader re-sorts them after parsing.
        /// </summary>
        public List<Item> Items = new List<Item>();
        public List<string> Categories = new List<string>();

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Channel Title: " + Title + Environment.NewLine);
            result.Append("  Link: " + (Link == null ? "null" : Link.ToString()) + Environment.NewLine);
            result.Append("  Image: " + (Image == null ? "null" : Image.ToString()) + Environment.NewLine);
            result.Append("  Description: " + Description + Environment.NewLine);
            // Dates are shown converted to UTC.
            result.Append("  PublicationDate: " + (!PublicationDate.HasValue ? "null" : PublicationDate.Value.ToUniversalTime().ToString()) + Environment.NewLine);
            result.Append("  LastBuildDate: " + (!LastBuildDate.HasValue ? "null" : LastBuildDate.Value.ToUniversalTime().ToString()) + Environment.NewLine);
            result.Append("  Categories: " + Environment.NewLine);
            foreach (string s in this.Categories)
            {
                result.Append("    " + s + Environment.NewLine);
            }
            if (Categories.Count == 0)
            {
                result.Append(" No categories" + Environment.NewLine);
            }
            result.Append("  Items: " + Items.Count + Environment.NewLine);
            foreach (Item itm in this.Items)
            {
                result.Append(Indent(4, itm.ToString()));
            }

            return result.ToString();
        }

        /// <summary>
        /// Line endings are normalised to '\n' before splitting, and each line gets the indent plus
        /// Environment.NewLine. A source ending in a newline, as every Item.ToString does, leaves
        /// an empty last piece. With 4 spaces, "A\nB\n" therefore becomes "    A", "    B" and a
        /// line of four spaces.
        /// </summary>
        static string Indent(int numberOfSpaces, string source)
        {
            source = source.Replace(Environment.NewLine, "\n");

            string indentString = "".PadLeft(numberOfSpaces);
            StringBuilder result = new StringBuilder();
            string[] lines = source.Split('\n');
            foreach (string line in lines)
            {
                result.Append(indentString);
                result.Append(line);
                result.Append(Environment.NewLine);
            }

            return result.ToString();
        }

        [Serializable]
        public class Item
        {
            public string Title;
            public string Author;
            public Uri Link;
            public string Category;
            public string Description;
            /// <summary>
            /// Guid.Empty means no identifier yet; the readers fill it with a hash of an id, a link
            /// or a title.
            /// </summary>
            public Guid UniqueIdentifier = Guid.Empty;
            public DateTime? PublicationDate = null;

            public override string ToString()
            {
                StringBuilder result = new StringBuilder();
                result.Append("Item Title: " + Title + Environment.NewLine);
                // The author line appears only when an author is set, whereas the other fields
                // print even when null.
                if (Author != null)
                {
                    result.Append("Item Author: " + Author + Environment.NewLine);
                }
                result.Append("  Link: " + (Link == null ? "null" : Link.ToString()) + Environment.NewLine);
                result.Append("  Description: " + Description + Environment.NewLine);
                result.Append("  PublicationDate: " + (!PublicationDate.HasValue ? "null" : PublicationDate.Value.ToUniversalTime().ToString()) + Environment.NewLine);
                result.Append("  UniqueIdentifier: " + UniqueIdentifier + Environment.NewLine);
                return result.ToString();
            }
        }
    }
}
