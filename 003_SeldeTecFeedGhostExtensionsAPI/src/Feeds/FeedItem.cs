using System;

namespace SeldeTec.FeedGhost.ExtensionsAPI.Feeds
{
    /// <summary>
    /// Base class for a Feed Item.
    /// </summary>
    public abstract class FeedItem
    {
        /// <summary>
        /// A guaranteed unique ID for this Feed Item. A GUID is used for uniqueness.
        /// </summary>
        public abstract Guid Id { get; }

        /// <summary>
        /// The Feed that contains this Item.
        /// </summary>
        public abstract Feed Parent { get; }

        /// <summary>
        /// The title of this Item.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// The URL to this item, in its original source. May, or may not be reachable.
        /// </summary>
        public abstract Uri UriToItem { get; }

        /// <summary>
        /// An HTML representation of the body of this item, not including the Title.
        /// Can be <see langword="null"/>.
        /// </summary>
        public abstract string RawContent { get; }

        /// <summary>
        /// An XHTML representation of the body of this item, not including the Title.
        /// </summary>
        public abstract string XHtmlContent { get; }

        /// <summary>
        /// The author of this item. Not normally used.
        /// </summary>
        public abstract string Author { get; }
    }
}
