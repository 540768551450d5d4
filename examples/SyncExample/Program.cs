using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Syncro;
using SeldeTec.Utility.Security;
using SeldeTec.Utility.Serialization.Streaming;

namespace SyncExample
{
    /// <summary>
    /// Syncs a tree through the sync server at the address given, first as one device, then as a
    /// second device that starts with an empty tree, and prints the second device's tree. Each
    /// device is a SyncroManager on a DefaultTriggerPolicy; a Windows Forms timer calls
    /// ProcessSyncChanges as the application does.
    /// Usage: SyncExample http://127.0.0.1:8765/ [tree file saved by FeedCoreExample] [user name]
    /// </summary>
    static class Program
    {
        const int GiveUpSeconds = 90;

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 3)
            {
                Console.Error.WriteLine("usage: SyncExample <server address> [<tree file>] [<user name>]");
                return 1;
            }

            // The client joins its page to the server address, which must end with a slash.
            Uri server = new Uri(args[0].EndsWith("/") ? args[0] : args[0] + "/");
            RootNode first = args.Length > 1 ? Load(args[1]) : SmallTree();
            // A new tree's root has no Id; the host gives it one.
            if (first.Id == Guid.Empty)
            {
                first.Id = Guid.NewGuid();
            }
            string user = args.Length > 2 ? args[2] : "example-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            SyncroSettings settings = new SyncroSettings(user, StringToGuidEncoder.OneOffEncode("example password"), server);
            Console.WriteLine("Account {0} on {1}", user, server);

            RootNode second = new RootNode { Id = Guid.NewGuid(), Title = "Second device" };
            Queue<RootNode> devices = new Queue<RootNode>(new[] { first, second });
            RootNode root = null;
            SyncroManager manager = null;
            DateTime started = DateTime.Now;
            string message = null;

            Timer timer = new Timer { Interval = 250 };
            timer.Tick += delegate
            {
                if (manager == null)
                {
                    root = devices.Dequeue();
                    started = DateTime.Now;
                    manager = new SyncroManager(settings, root, new DefaultTriggerPolicy());
                    return;
                }

                string shown;
                manager.ProcessSyncChanges(out shown);
                if (shown != "")
                {
                    message = shown;
                }
                else if (DateTime.Now > started.AddSeconds(GiveUpSeconds))
                {
                    message = "Gave up waiting for the sync.";
                }
                // Synced: the server has all of this device's changes and it has the server's.
                else if (!(root.LastSuccessfulSync > started && root.SyncVersion != -1 && root.JournalingStreamer.Stream.Length == 0))
                {
                    return;
                }

                Console.WriteLine("{0}: {1}", root == first ? "First device" : "Second device",
                    message ?? String.Format("synced at version {0}", root.SyncVersion));
                manager.Dispose();
                manager = null;
                if (message != null || devices.Count == 0)
                {
                    timer.Stop();
                    Application.ExitThread();
                }
            };
            timer.Start();
            Application.Run();

            if (message != null)
            {
                return 1;
            }

            Console.WriteLine("Second device's tree:");
            Print(second, "  ");
            Console.WriteLine("Tags: {0}", string.Join(", ", second.TaggedItems.Tags));
            foreach (TaggedItem tagged in second.TaggedItems.Children)
            {
                Console.WriteLine("  [{0}] {1} ({2})", string.Join(", ", tagged.Tags), tagged.Title, tagged.SubscriptionTitle);
            }
            foreach (KeyValuePair<Guid, RootNode.NewsItemUserState> state in second.OrphanedNewsItemStates)
            {
                Console.WriteLine("Item {0}, not fetched here yet: {1}{2}", state.Key, state.Value.ReadState, state.Value.IsDeleted ? ", deleted" : "");
            }
            return 0;
        }

        static RootNode Load(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return new StreamingReader(stream).Read<RootNode>();
            }
        }

        /// <summary>
        /// A folder with a subscription holding one read, tagged item, and a subscription beside it.
        /// </summary>
        static RootNode SmallTree()
        {
            RootNode root = new RootNode { Title = "My feeds" };
            FolderNode folder = new FolderNode { Id = Guid.NewGuid(), Title = "News" };
            SubscriptionNode news = new SubscriptionNode { XmlLink = new Uri("http://news.example.com/rss"), Title = "Example News" };
            NewsFeedItemNode item = new NewsFeedItemNode { Id = Guid.NewGuid(), Title = "Star City launches" };
            root.Children.Add(folder);
            folder.Children.Add(news);
            news.NewsItems.Add(item);
            root.Children.Add(new SubscriptionNode { XmlLink = new Uri("http://blog.example.com/atom"), Title = "Example Blog" });
            item.UserReadState = ReadState.Read;
            root.TaggedItems.Tags.Add("space");
            root.TaggedItems.TagItem(item, "space");
            return root;
        }

        static void Print(FeedNode node, string indent)
        {
            FolderNode folder = node as FolderNode;
            SubscriptionNode subscription = node as SubscriptionNode;
            if (folder != null)
            {
                Console.WriteLine("{0}+ {1}", indent, folder.Title);
                foreach (FeedNode child in folder.Children)
                {
                    Print(child, indent + "  ");
                }
            }
            else if (subscription != null)
            {
                Console.WriteLine("{0}* {1} <{2}>", indent, subscription.Title, subscription.XmlLink);
            }
        }
    }
}
