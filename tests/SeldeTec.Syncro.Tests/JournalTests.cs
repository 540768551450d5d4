/*
 * Checks how SyncroManager turns edits to a RootNode tree into change records in the root's
 * journal. The tests cover which edits give which record kinds, in what order, and with what
 * fields and version; that suspended edits are left out; and what each ClearJournal mode keeps.
 * Each manager points at port 1 on the loopback address, which nothing here serves, and uses
 * RecordingPolicy, so nothing is synced. Host.Process moves pending edits into the journal.
 */
using System;
using System.Linq;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Syncro.Common;
using Xunit;

namespace SeldeTec.Syncro.Tests
{
	public class JournalTests
	{
		[Fact]
		public void LocalEditsBecomeChangeRecordsInTheJournal()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 3 };
			SubscriptionNode sub = Host.Subscription("A");
			NewsFeedItemNode item = Host.Item("One");
			root.Children.Add(sub);
			sub.NewsItems.Add(item);
			var policy = new RecordingPolicy();
			var sm = new SyncroManager(Host.Settings(new Uri("http://127.0.0.1:1/")), root, policy);

			FolderNode folder = Host.Folder("News");
			root.Children.Add(folder);
			// The folder added after the manager was created is not journaled yet; records appear
			// only when Process runs.
			Assert.Empty(Host.Journal(root));
			// This Process journals the folder add as its own FolderChanged, ahead of the edits
			// below.
			Host.Process(sm);
			folder.MoveIntoThisFolder(sub);
			sub.UserPrioritySetting = Priority.High;
			sub.NewsItems.Add(Host.Item("Two"));
			item.UserReadState = ReadState.Read;
			root.TaggedItems.TagItem(item, "mono");
			root.TaggedItems.Tags.Add("mono");
			var term = new SearchTerm { Id = Guid.NewGuid(), QueryText = "linux", PriorityBoostDirection = PriorityBoostDirection.DownLow };
			root.SearchTerms.Add(term);

			Assert.Equal("", Host.Process(sm));
			var journal = Host.Journal(root);
			Assert.Equal(new[] { "FolderChanged", "TreeItemMoved", "SubscriptionChangedV2", "PriorityStateChanged", "StateChanged", "StateChanged",
				"TaggedItemAdded", "TaggedItemTagsAdded", "TagAdded", "PriorityAddEditSearchTerm" }, Host.Kinds(journal));
			Assert.All(journal, record => Assert.Equal(3, record.VersionUpdated));
			var added = (FolderChanged)journal[0];
			Assert.Equal(new object[] { folder.Id, ChangeType.Added, "News", root.Id }, new object[] { added.Id, added.ChangeType, added.Title, added.ParentNode });
			var moved = (TreeItemMoved)journal[1];
			// The subscription is the folder's only child, so it has no next sibling and
			// NewNextSibling is Guid.Empty.
			Assert.Equal(new[] { sub.Id, folder.Id, Guid.Empty }, new[] { moved.Id, moved.NewParentNode, moved.NewNextSibling });
			var edited = (SubscriptionChangedV2)journal[2];
			// Priority.High is written as 1; SyncTests reads 2 as Medium and 3 as Low.
			Assert.Equal(new object[] { ChangeType.Changed, 1, folder.Id }, new object[] { edited.ChangeType, edited.UserPrioritySetting, edited.ParentNode });
			var points = (PriorityStateChanged)journal[3];
			// The subscription holds the two items One and Two when this record is made, and the
			// point fields stay null.
			Assert.Equal(new int?[] { 2, null, null }, new[] { points.ArticlesPublished, points.AccumulatedPointsLocal, points.AccumulatedPointsServer });
			var read = (NewsItemChanged.StateChanged)journal[5];
			Assert.Equal(new object[] { item.Id, NewsItemChanged.State.Read }, new object[] { read.Id, read.NewReadState });
			var tagged = (TaggedItemChanged.TaggedItemAdded)journal[6];
			Assert.Equal(new object[] { item.Id, "One", NewsItemChanged.State.Read }, new object[] { tagged.Id, tagged.Title, tagged.ReadState });
			Assert.Equal(new[] { "mono" }, ((TaggedItemChanged.TaggedItemTagsAdded)journal[7]).TagNames);
			Assert.Equal("mono", ((TaggedItemChanged.TagAdded)journal[8]).TagName);
			var search = (PriorityAddEditSearchTerm)journal[9];
			// BoostDirection 1 is the number SyncTests turns back into
			// PriorityBoostDirection.DownLow.
			Assert.Equal(new object[] { term.Id, "linux", 1 }, new object[] { search.Id, search.SearchTerm, search.BoostDirection });
			// Each of the two Process calls that added records asked for one delayed sync.
			Assert.Equal(2, policy.DelayedSyncs);

			// Edits made while the Suspend scope is open are not journaled, so the count below
			// stays at 10.
			using (sm.Suspend())
			{
				folder.Title = "Hidden";
				root.TaggedItems.Tags.Remove("mono");
			}
			Host.Process(sm);
			Assert.Equal(10, Host.Journal(root).Count);
		}

		[Fact]
		public void AnEditedTaggedItemIsJournaledWithItsCategory()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 1 };
			NewsFeedItemNode item = Host.Item("One");
			SubscriptionNode sub = Host.Subscription("A");
			root.Children.Add(sub);
			sub.NewsItems.Add(item);
			var sm = new SyncroManager(Host.Settings(new Uri("http://127.0.0.1:1/")), root, new RecordingPolicy());
			// TagItem returns the TaggedItem, and setting its Category and Comment afterwards is
			// what yields the TaggedItemEdited record.
			TaggedItem tagged = root.TaggedItems.TagItem(item, "mono");
			tagged.Category = "Space";
			tagged.Comment = "Worth keeping";
			Host.Process(sm);

			// Single shows that the two property sets end up in one edited record holding both
			// values.
			var edited = Host.Journal(root).OfType<TaggedItemChanged.TaggedItemEdited>().Single();
			Assert.Equal(new[] { "Space", "Worth keeping" }, new[] { edited.Category, edited.Comment });
		}

		[Fact]
		public void ClearJournalOfTreeItemsKeepsTheRestAndOfAllItemsEmptiesIt()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 1 };
			NewsFeedItemNode item = Host.Item("One");
			SubscriptionNode sub = Host.Subscription("A");
			root.Children.Add(sub);
			sub.NewsItems.Add(item);
			var sm = new SyncroManager(Host.Settings(new Uri("http://127.0.0.1:1/")), root, new RecordingPolicy());
			root.Children.Add(Host.Folder("News"));
			item.UserReadState = ReadState.Read;
			Host.Process(sm);
			item.UserReadState = ReadState.Unread;
			root.TaggedItems.Tags.Add("mono");
			sub.Title = "A2";
			Host.Process(sm);
			// The first Process gives the folder and the Read state; the second gives Unread, the
			// tag and the rename, in that order.
			Assert.Equal(new[] { "FolderChanged", "StateChanged", "StateChanged", "TagAdded", "SubscriptionChangedV2" }, Host.Kinds(Host.Journal(root)));

			// Tree records go; the read states collapse to the latest per item.
			sm.ClearJournal(SyncroManager.ClearJournalOf.TreeItemsOnly);
			var kept = Host.Journal(root);
			// The surviving read-state record comes after TagAdded, although the read records were
			// journaled first.
			Assert.Equal(new[] { "TagAdded", "StateChanged" }, Host.Kinds(kept));
			// Of Read and then Unread for the same item, only the latest, Unread, is kept.
			Assert.Equal(NewsItemChanged.State.Unread, ((NewsItemChanged.StateChanged)kept[1]).NewReadState);

			sm.ClearJournal(SyncroManager.ClearJournalOf.AllItems);
			Assert.Empty(Host.Journal(root));
			// The cached read states went with it, so the unchanged state is journaled again.
			item.Title = "One again";
			// Only the read state comes back; the title edit adds no record.
			Host.Process(sm);
			Assert.Equal(new[] { "StateChanged" }, Host.Kinds(Host.Journal(root)));
		}
	}
}
