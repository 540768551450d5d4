using System.Collections.Generic;
using SeldeTec.FeedGhost.ExtensionsAPI.Feeds;

namespace SeldeTec.FeedGhost.ExtensionsAPI
{
    /// <summary>
    /// Base class containing data about the FeedGhost UI state at any one time.
    /// </summary>
    public abstract class AppState
    {
        /// <summary>
        /// The currently selected Feed in the main FeedGhost UI.
        /// Is <see langword="null" /> if none, or if a Feed Folder is selected instead.
        /// </summary>
        public abstract Feed SelectedFeed { get; }

        /// <summary>
        /// The currently selected Feed Folder in the main FeedGhost UI.
        /// Is <see langword="null" /> if none, or if a Feed is selected instead.
        /// </summary>
        public abstract FeedFolder SelectedFeedFolder { get; }

        /// <summary>
        /// The currently selected Feed Items in the main FeedGhost UI.
        /// Is <see langword="null" /> if none are selected.
        /// </summary>
        public abstract IList<FeedItem> SelectedFeedItems { get; }
    }
}
