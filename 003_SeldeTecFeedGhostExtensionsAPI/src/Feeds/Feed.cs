using System;

namespace SeldeTec.FeedGhost.ExtensionsAPI.Feeds
{
    /// <summary>
    /// Base class for a Feed.
    /// </summary>
    public abstract class Feed
    {
        /// <summary>
        /// A guaranteed unique ID for this Feed. A GUID is used for uniqueness.
        /// </summary>
        public abstract Guid Id { get; }

        /// <summary>
        /// The title of this Feed.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// The author of this Feed. Not normally used.
        /// </summary>
        public abstract string Author { get; }

        /// <summary>
        /// The description of this Feed.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// The URL to the RSS XML file.
        /// </summary>
        public abstract Uri XmlUri { get; }

        /// <summary>
        /// The URL to the web site containing the articles of this Feed.
        /// </summary>
        public abstract Uri WebSiteUri { get; }
    }
}
