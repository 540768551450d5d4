using System;

using System.Windows.Forms;

namespace SeldeTec.FeedGhost.ExtensionsAPI
{
    /// <summary>
    /// Main base class for interacting with FeedGhost.
    /// </summary>
    public abstract class FeedGhostHub
    {
        /// <summary>
        /// Raises a non-modal notification in FeedGhost, appearings in the bottom-right corner of the screen.
        /// The Notification will automatically be removed after 30 seconds.
        /// </summary>
        /// <param name="title">The title of the notification, not more than 80 characters.</param>
        /// <param name="description">A verbose description of the notification.</param>
        /// <param name="notificationClicked">A delegate that will be called when then notification balloon is clicked. The window will be the main FeedGhost window. Can be <see langword="null"/>.</param>
        public abstract void RaiseNonModalNotification(string title, string description, NotificationClicked notificationClicked);

        /// <summary>
        /// Adds a command to the main FeedGhost Command Bar.
        /// </summary>
        /// <param name="where">Which add-on group to add this Command to.</param>
        /// <param name="command">The command itself.</param>
        public abstract void AddToCommandBar(CommandBarGroup where, Command command);

        /// <summary>
        /// Adds a command to the context menu that appears when you right click on the Tree Feed Folder area of FeedGhost.
        /// </summary>
        /// <param name="command">The command itself.</param>
        public abstract void AddToTreeFolderContextMenu(Command command);

        /// <summary>
        /// Adds a command to the context menu that appears when you right click on the Tree Feed area of FeedGhost.
        /// </summary>
        /// <param name="command">The command itself.</param>
        public abstract void AddToTreeFeedContextMenu(Command command);

        /// <summary>
        /// Adds a command to the context menu that appears when you right click on the Feed Item list of FeedGhost.
        /// </summary>
        /// <param name="command">The command itself.</param>
        public abstract void AddToFeedItemListContextMenu(Command command);

        /// <summary>
        /// Gets a reference to the root Feed Folder tree.
        /// </summary>
        public abstract SeldeTec.FeedGhost.ExtensionsAPI.Feeds.FeedFolder Feeds { get; }

        /// <summary>
        /// Gets the current version of FeedGhost.
        /// </summary>
        public abstract Version Version { get; }

        /// <summary>
        /// Delegate used in <see cref="RaiseNonModalNotification" />
        /// </summary>
        /// <param name="window" >The main FeedGhost window.</param>
        public delegate void NotificationClicked(IWin32Window window);
    }
}
