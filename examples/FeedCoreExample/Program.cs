/*
 * Parses each feed file named on the command line and builds a tree of one folder holding a
 * subscription per file, each with that file's items. The very first item read is tagged. The tree
 * is written through a StreamingWriter to a temporary file and read back through a
 * StreamingReader. The loaded copy, not the original, is printed with its tags, so the output
 * shows what survives the round trip.
 */
using System;
using System.IO;
using System.Xml;
using SeldeTec.FeedCore;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.FeedCore.Readers;
using SeldeTec.Utility.Serialization.Streaming;

namespace FeedCoreExample
{
    /// <summary>
    /// Reads the feed files named on the command line into subscriptions of a new tree, tags the
    /// first item, saves the tree to a file, loads it back and prints it.
    /// Usage: FeedCoreExample feed.xml [more feeds...]  (samples: sample-rss.xml, sample-atom.xml)
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: FeedCoreExample <feed file> [<feed file> ...]");
                return 1;
            }

            RootNode root = new RootNode { Title = "My feeds" };
            FolderNode folder = new FolderNode { Id = Guid.NewGuid(), Title = "Read from files" };
            root.Children.Add(folder);
            NewsFeedItemNode firstItem = null;

            foreach (string file in args)
            {
                // An absolute path is needed because the Uri constructor rejects a relative one.
                string path = Path.GetFullPath(file);
                Channel channel;
                try
                {
                    // Only parse, XML and I/O failures are caught. The first failing file ends the
                    // run with 1 before anything is saved, and other exceptions propagate.
                    channel = FeedReader.Read(new Uri(path));
                }
                catch (Exception e) when (e is ParseException || e is XmlException || e is IOException)
                {
                    Console.WriteLine("{0}: {1}: {2}", file, e.GetType().Name, e.Message);
                    return 1;
                }
                SubscriptionNode subscription = new SubscriptionNode
                {
                    XmlLink = new Uri(path),
                    Title = channel.Title,
                    WebSiteLink = channel.Link,
                    Description = channel.Description,
                };
                folder.Children.Add(subscription);

                foreach (Channel.Item item in channel.Items)
                {
                    NewsFeedItemNode node = new NewsFeedItemNode
                    {
                        Id = item.UniqueIdentifier,
                        Title = item.Title,
                        Link = item.Link,
                        Description = item.Description,
                        Category = item.Category,
                        Author = item.Author,
                        PublicationDate = item.PublicationDate,
                        CreatedDate = DateTime.Now,
                    };
                    subscription.NewsItems.Add(node);
                    // Set only once: it holds the first item of the first file that has items.
                    if (firstItem == null)
                    {
                        firstItem = node;
                    }
                }
            }

            // If no file has items, nothing is tagged and the Tags line prints empty.
            if (firstItem != null)
            {
                // The tag name goes into the root's tag list before the item is tagged with it.
                root.TaggedItems.Tags.Add("first");
                root.TaggedItems.TagItem(firstItem, "first");
            }

            string treeFile = Path.Combine(Path.GetTempPath(), "FeedCoreExample.tree");
            using (FileStream stream = File.Create(treeFile))
            {
                // The using block closes the file before its length is read and before it is
                // opened again.
                new StreamingWriter(stream).Write(root);
            }
            Console.WriteLine("Saved the tree to {0} ({1} bytes); loaded back:", treeFile, new FileInfo(treeFile).Length);

            RootNode loaded;
            using (FileStream stream = File.OpenRead(treeFile))
            {
                loaded = new StreamingReader(stream).Read<RootNode>();
            }
            Print(loaded, "");
            Console.WriteLine("Tags: {0}", string.Join(", ", loaded.TaggedItems.Tags));
            foreach (TaggedItem tagged in loaded.TaggedItems.Children)
            {
                Console.WriteLine("  [{0}] {1} ({2})", string.Join(", ", tagged.Tags), tagged.Title, tagged.SubscriptionTitle);
            }
            return 0;
        }

        /// <summary>
        /// Folders print as "+ title" and recurse two spaces deeper. Subscriptions print as "*
        /// title &lt;site link&gt;", followed by their items. Any other node prints nothing.
        /// </summary>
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
                Console.WriteLine("{0}* {1} <{2}>", indent, subscription.Title, subscription.WebSiteLink);
                foreach (NewsFeedItemNode item in subscription.NewsItems)
                {
                    // Only items with an associated tagged item get a suffix, such as "  [first]"
                    // for the item tagged above.
                    string tags = item.AssociatedTaggedItem == null ? "" : "  [" + string.Join(", ", item.AssociatedTaggedItem.Tags) + "]";
                    // A date prints in this form, for example 2024-01-02 09:30.
                    Console.WriteLine("{0}  - {1:yyyy-MM-dd HH:mm} {2}{3}", indent, item.PublicationDate, item.Title, tags);
                }
            }
        }
    }
}
