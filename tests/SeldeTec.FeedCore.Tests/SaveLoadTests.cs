/*
 * Round-trips a RootNode through StreamingWriter and StreamingReader over a MemoryStream. The
 * first test checks that the loaded tree rebuilds its folders, subscriptions, items, parent links,
 * tagged items, tag list, search terms, sync version, expiry date and journal bytes. The second
 * test checks that the journal stays writable after loading, appends to the saved bytes, and is
 * emptied when SyncVersion is set to -1.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Utility.Serialization.Streaming;
using Xunit;

namespace SeldeTec.FeedCore.Tests
{
	public class SaveLoadTests
	{
		[Fact]
		public void SavesAndLoadsAWholeRootNode ()
		{
			var root = new RootNode { Title = "Root" };
			var folder = new FolderNode { Id = Guid.NewGuid (), Title = "News" };
			root.Children.Add (folder);
			SubscriptionNode sub = NodeTreeTests.Subscription ("Feed");
			sub.Username = "ann";
			sub.Password = "s3cret";
			sub.WebSiteLink = new Uri ("http://feed.example.com/");
			folder.Children.Add (sub);
			// A fixed UTC instant is converted to local time, so the equality checks after loading
			// cover both the value and the kind read back.
			var date = new DateTime (2003, 6, 10, 4, 0, 0, DateTimeKind.Utc).ToLocalTime ();
			NewsFeedItemNode first = NodeTreeTests.Item ("First"), second = NodeTreeTests.Item ("Second");
			first.PublicationDate = date;
			first.Link = new Uri ("http://feed.example.com/1");
			sub.NewsItems.AddRange (new[] { first, second });
			root.TaggedItems.Tags.Add (new TagInfo ("keep", 3));
			// TagItem returns the tagged item, so Comment can be set in the same expression;
			// "keep" is in the manager's tag list and "later" is not.
			root.TaggedItems.TagItem (first, "keep", "later").Comment = "note";
			var term = new SearchTerm { Id = Guid.NewGuid (), QueryText = "mono", PriorityBoostDirection = PriorityBoostDirection.DownLow, SyncVersion = 4 };
			root.SearchTerms.Add (term);
			// Journal bytes are written straight into the root's stream and are expected to be
			// saved along with the tree.
			root.JournalingStreamer.Stream.Write (new byte[] { 1, 2, 3 }, 0, 3);
			root.SyncVersion = 7;
			root.ExpiryDate = date;

			var stream = new MemoryStream ();
			new StreamingWriter (stream).Write (root);
			// The password must not appear as readable UTF-8 text in the output, yet the load
			// below must restore it.
			Assert.DoesNotContain ("s3cret", Encoding.UTF8.GetString (stream.ToArray ()));
			stream.Position = 0;
			RootNode loaded = new StreamingReader (stream).Read<RootNode> ();

			// The reader must consume every byte the writer produced.
			Assert.Equal (stream.Length, stream.Position);
			Assert.Equal ("Root", loaded.Title);
			Assert.Equal (7, loaded.SyncVersion);
			Assert.Equal (date, loaded.ExpiryDate);
			var loadedFolder = (FolderNode) loaded.Children.Single ();
			Assert.Equal (folder.Id, loadedFolder.Id);
			var loadedSub = (SubscriptionNode) loadedFolder.Children.Single ();
			Assert.Same (loadedFolder, loadedSub.Parent);
			Assert.Equal (new object[] { sub.Id, sub.XmlLink, sub.WebSiteLink, "Feed", "ann", "s3cret" },
				new object[] { loadedSub.Id, loadedSub.XmlLink, loadedSub.WebSiteLink, loadedSub.Title, loadedSub.Username, loadedSub.Password });
			Assert.Equal (new[] { "First", "Second" }, loadedSub.NewsItems.Select (i => i.Title));
			NewsFeedItemNode loadedFirst = loadedSub.NewsItems[0];
			Assert.Equal (new object[] { first.Id, date, first.Link }, new object[] { loadedFirst.Id, loadedFirst.PublicationDate, loadedFirst.Link });
			// Back-references are rebuilt on load: each item points to its loaded subscription,
			// and the tagged item points to the loaded root.
			Assert.Same (loadedSub, loadedFirst.ParentSubscription);

			TaggedItem tagged = loaded.TaggedItems.Find (first.Id);
			Assert.Equal (new[] { "keep", "later" }, tagged.Tags);
			Assert.Equal ("note", tagged.Comment);
			Assert.Same (loaded, tagged.RootNode);
			// Only "keep" comes back in the tag list, because "later" was only ever put on the
			// item.
			Assert.Equal ("keep:3", loaded.TaggedItems.Tags.Select (t => t.TagName + ":" + t.SyncVersion).Single ());
			SearchTerm loadedTerm = loaded.SearchTerms.Single ();
			Assert.Equal (new object[] { term.Id, "mono", PriorityBoostDirection.DownLow, 4 },
				new object[] { loadedTerm.Id, loadedTerm.QueryText, loadedTerm.PriorityBoostDirection, loadedTerm.SyncVersion });
			// The loaded journal is expected to be a MemoryStream holding exactly the saved bytes.
			Assert.Equal (new byte[] { 1, 2, 3 }, ((MemoryStream) loaded.JournalingStreamer.Stream).ToArray ());
		}

		[Fact]
		public void JournalAppendsAfterLoadAndClearsWhenSyncVersionIsReset ()
		{
			var root = new RootNode { SyncVersion = 2 };
			root.JournalingStreamer.Stream.WriteByte (9);
			var stream = new MemoryStream ();
			new StreamingWriter (stream).Write (root);
			stream.Position = 0;
			RootNode loaded = new StreamingReader (stream).Read<RootNode> ();

			Stream journal = loaded.JournalingStreamer.Stream;
			// Writing 10 after loading yields 9, 10, so the loaded journal is positioned at its
			// end rather than at the start.
			journal.WriteByte (10);
			Assert.Equal (new byte[] { 9, 10 }, ((MemoryStream) journal).ToArray ());
			Assert.True (journal.CanSeek && journal.CanRead && journal.CanWrite);

			// Setting the sync version to -1 truncates the journal to zero length.
			loaded.SyncVersion = -1;
			Assert.Equal (0, journal.Length);
		}
	}
}
