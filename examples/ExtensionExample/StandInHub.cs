// STAND-IN: this hub stands in for the application's hub, which the real application hands
// to each extension it loads. It only records what is added to the command bar and the menus
// and prints notifications; it has no feed tree and no windows.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SeldeTec.FeedGhost.ExtensionsAPI;
using SeldeTec.FeedGhost.ExtensionsAPI.Feeds;

namespace ExtensionExample
{
    /// <summary>
    /// Stand-in for the application's hub.
    /// </summary>
    public class StandInHub : FeedGhostHub
    {
        /// <summary>
        /// Every command added, with the place it was added to.
        /// </summary>
        public readonly List<KeyValuePair<string, Command>> Added = new List<KeyValuePair<string, Command>>();

        public override void RaiseNonModalNotification(string title, string description, NotificationClicked notificationClicked)
        {
            Console.WriteLine("[notification] {0}: {1}", title, description);
        }

        public override void AddToCommandBar(CommandBarGroup where, Command command)
        {
            Added.Add(new KeyValuePair<string, Command>("command bar, " + where, command));
        }

        public override void AddToTreeFolderContextMenu(Command command)
        {
            Added.Add(new KeyValuePair<string, Command>("feed folder menu", command));
        }

        public override void AddToTreeFeedContextMenu(Command command)
        {
            Added.Add(new KeyValuePair<string, Command>("feed menu", command));
        }

        public override void AddToFeedItemListContextMenu(Command command)
        {
            Added.Add(new KeyValuePair<string, Command>("feed item menu", command));
        }

        public override FeedFolder Feeds
        {
            get { return null; }
        }

        public override Version Version
        {
            get { return new Version(1, 0); }
        }
    }

    /// <summary>
    /// Stand-in for the application's state: nothing is selected.
    /// </summary>
    public class StandInAppState : AppState
    {
        public override Feed SelectedFeed { get { return null; } }
        public override FeedFolder SelectedFeedFolder { get { return null; } }
        public override IList<FeedItem> SelectedFeedItems { get { return null; } }
    }
}
