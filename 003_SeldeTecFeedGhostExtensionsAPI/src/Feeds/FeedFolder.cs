using System;
using System.Collections.Generic;
using System.Xml;

namespace SeldeTec.FeedGhost.ExtensionsAPI.Feeds
{
    /// <summary>
    /// Base class for a Feed Folder.
    /// </summary>
    public abstract class FeedFolder
    {
        /// <summary>
        /// A guaranteed unique ID for this Feed Folder. A GUID is used for uniqueness.
        /// </summary>
        public abstract Guid Id { get; }

        /// <summary>
        /// The title of this Feed Folder. Cannot be empty or contain the carets '&lt;' or '&gt;'.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Gets the Parent Feed Folder of this Feed Folder.
        /// Is <see langword="null" /> if this Feed Folder is the root Feed Folder.
        /// </summary>
        public abstract FeedFolder Parent { get; }

        /// <summary>
        /// The Feed Folders directly contained within this Feed Folder.
        /// Is <see langword="null" /> if none exist.
        /// </summary>
        public abstract IList<FeedFolder> SubFolders { get; }

        /// <summary>
        /// The Feeds directly contained within this Feed Folder.
        /// Is <see langword="null" /> if none exist.
        /// </summary>
        public abstract IList<Feed> Feeds { get; }

        /// <summary>
        /// Exports this Feed Folder (and its contain) as an OPML document.
        /// </summary>
        /// <param name="textWriter">The XmlTextWriter to send the OPML to.</param>
        public abstract void ExportOpml(XmlTextWriter textWriter);
    }
}
