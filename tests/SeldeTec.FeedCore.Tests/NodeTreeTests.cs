/*
 * Exercises the feed node tree through its public surface, building a root with folders,
 * subscriptions and items and checking child order, parent links and the FeedNodeChanged events
 * the root raises for each edit. Each test attaches its handler either before or after building
 * the tree, so what it records depends on that point. Subscription derives its feed address from
 * the title and Item gives each item a fresh Guid; the save and load tests reuse both. Later tests
 * cover share-state propagation, the tagged item manager and the search term list, whose changes
 * also arrive through the root's event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Utility.Collections;
using Xunit;

namespace SeldeTec.FeedCore.Tests
{
	public class NodeTreeTests
	{
		internal static SubscriptionNode Subscription (string title)
		{
			return new SubscriptionNode { XmlLink = new Uri ("http://" + title.ToLower () + ".example.com/feed"), Title = title };
		}

		/// <summary>
		/// Every call makes a new Guid, so two items with the same title still differ by Id, which
		/// is what the tag lookups by Find rely on.
		/// </summary>
		internal static NewsFeedItemNode Item (string title)
		{
			return new NewsFeedItemNode { Id = Guid.NewGuid (), Title = title };
		}

		/// <summary>
		/// Titles come back in child order, so the order assertions compare positions as well as
		/// contents.
		/// </summary>
		static string[] Titles (FolderNode folder)
		{
			return folder.Children.Select (n => n.Title).ToArray ();
		}

		[Fact]
		public void EditsTheTreeAndRaisesFeedNodeChanged ()
		{
			var root = new RootNode { Title = "Root" };
			// Each event is flattened to "EventType titles" so that the whole sequence can be
			// checked with a single assertion at the end.
			var events = new List<string> ();
			root.FeedNodeChanged += (sender, e) => events.Add (e.EventType + " " + string.Join (",", e.FeedNodes.Select (n => n.Title)));
			var folder = new FolderNode { Id = Guid.NewGuid (), Title = "News" };
			SubscriptionNode a = Subscription ("A"), b = Subscription ("B"), c = Subscription ("C");

			root.Children.Add (folder);
			folder.Children.Add (a);
			folder.Children.Add (c);
			// Passing c.Id inserts b in front of c, giving A, B, C rather than A, C, B.
			folder.Children.Add (b, c.Id);
			Assert.Equal (new[] { "A", "B", "C" }, Titles (folder));
			// c reaches the root through folder, even though c was added after folder was
			// attached.
			Assert.Same (root, c.RootNode);

			// The second argument is the node to follow, so c lands after folder and gives News,
			// C; passing null, as the next test does, puts the node first.
			root.MoveIntoThisFolder (c, folder);
			Assert.Equal (new[] { "News", "C" }, Titles (root));
			Assert.Same (root, c.Parent);

			folder.RemoveChild (a);
			Assert.Equal (new[] { "B" }, Titles (folder));
			Assert.Null (a.Parent);

			b.Title = "B2";
			// One Inserted event is raised per add, in call order, so B comes after C even though
			// it sits before it. The move event's node list yields the title Root, not C, and the
			// title change is reported as Dirtied under the new title.
			Assert.Equal (new[] { "Inserted News", "Inserted A", "Inserted C", "Inserted B", "Moved Root", "Deleted A", "Dirtied B2" }, events);
		}

		[Fact]
		public void MoveWithinAFolderReportsTheOldNextSibling ()
		{
			var root = new RootNode ();
			var folder = new FolderNode { Id = Guid.NewGuid (), Title = "News" };
			root.Children.Add (folder);
			SubscriptionNode a = Subscription ("A"), b = Subscription ("B"), c = Subscription ("C");
			folder.Children.AddRange (new[] { a, b, c });
			var moves = new List<FeedNode.FeedMovedEventArgs> ();
			// The handler is attached after building, so the inserts are not recorded, and only
			// move events are kept.
			root.FeedNodeChanged += (sender, e) => moves.AddRange (new[] { e }.OfType<FeedNode.FeedMovedEventArgs> ());

			folder.MoveIntoThisFolder (b, null);

			Assert.Equal (new[] { "B", "A", "C" }, Titles (folder));
			// OldPriorSibling holds c, the node that followed b before the move, not A, which
			// preceded it.
			Assert.Same (c, moves.Single ().OldPriorSibling);
		}

		[Fact]
		public void ItemsTakeTheShareStateOfTheirSubscription ()
		{
			SubscriptionNode sub = Subscription ("Private");
			// The share state is set before the item is added, and the item takes it at add time.
			sub.Shared = false;
			NewsFeedItemNode item = Item ("Story");

			sub.NewsItems.Add (item);

			Assert.False (item.IsShared);
		}

		[Fact]
		public void UnsharedFolderRefusesSharedNodes ()
		{
			var root = new RootNode ();
			var folder = new FolderNode { Id = Guid.NewGuid (), Title = "Private" };
			root.Children.Add (folder);
			SubscriptionNode inside = Subscription ("Inside");
			folder.Children.Add (inside);

			// Making the folder unshared also clears Shared on the child it already holds.
			folder.Shared = false;
			Assert.False (inside.Shared);

			// A subscription built by the helper is shared, so adding it throws; only one
			// explicitly set to unshared is accepted.
			Assert.Throws<NonSharingFoldersCannotContainSharableItems> (() => folder.Children.Add (Subscription ("Shared")));
			SubscriptionNode unshared = Subscription ("Unshared");
			unshared.Shared = false;
			folder.Children.Add (unshared);
			Assert.Same (folder, unshared.Parent);
		}

		[Fact]
		public void TagsItemsWithTagsAddedAndRemovedEvents ()
		{
			var root = new RootNode ();
			TaggedItemManager tags = root.TaggedItems;
			var extras = new List<object> ();
			root.FeedNodeChanged += (sender, e) => extras.Add (e.ExtraInformation);
			NewsFeedItemNode item = Item ("Story"), other = Item ("Other");

			// Creating the tagged item raises no TagsAdded. Tagging again with news and tech
			// returns the same object and adds only the missing tag, so the single TagsAdded event
			// carries just "tech".
			TaggedItem tagged = tags.TagItem (item, "news");
			Assert.Same (tagged, tags.Find (item.Id));
			Assert.Equal ("Story", tagged.Title);
			Assert.Same (tagged, tags.TagItem (item, "news", "tech"));
			Assert.Equal (new[] { "news", "tech" }, tagged.Tags);
			tagged.Tags.Remove ("news");

			Assert.Equal (new[] { "tech" }, extras.OfType<TaggedItem.TagsAdded> ().Single ().TagNames);
			Assert.Equal (new[] { "news" }, extras.OfType<TaggedItem.TagsRemoved> ().Single ().TagNames);

			tags.TagItem (other, "tech", "misc");
			// This removes tech from every item; an item left with no tags is dropped, so item
			// disappears while other keeps misc.
			tags.ClearTagFromChildren ("tech");
			Assert.Null (tags.Find (item.Id));
			Assert.Equal (new[] { "misc" }, tags.Find (other.Id).Tags);
			// The padded name still matches, so HasTag trims the name it is given.
			Assert.True (tags.Find (other.Id).HasTag (" misc "));
		}

		[Fact]
		public void TagListChangesAreReportedAndRemovedTagsLeaveTheItems ()
		{
			var root = new RootNode ();
			TaggedItemManager tags = root.TaggedItems;
			var infos = new List<TaggedItemManager.TagsEventInfo> ();
			// Only TagsEventInfo events are recorded, and each one must need sync and name the
			// manager as its node.
			root.FeedNodeChanged += (sender, e) => {
				var info = e.ExtraInformation as TaggedItemManager.TagsEventInfo;
				if (info != null) {
					Assert.True (e.NeedSync);
					Assert.Same (tags, e.FeedNodes[0]);
					infos.Add (info);
				}
			};
			tags.Tags.Add ("keep");
			tags.Tags.Add (new TagInfo ("drop", 4));
			NewsFeedItemNode item = Item ("Story"), only = Item ("Only");
			tags.TagItem (item, "keep", "drop");
			tags.TagItem (only, "drop");

			tags.Tags.Remove ("drop");

			Assert.Equal (new[] { "keep" }, tags.Tags.Select (t => t.TagName));
			Assert.Equal (new[] { "keep" }, tags.Find (item.Id).Tags);
			Assert.Null (tags.Find (only.Id));
			// Adding the two tags and removing one give three entries, so the TagItem calls raise
			// no TagsEventInfo; the removed tag also leaves every item, and "only", which had just
			// that tag, is dropped.
			Assert.Equal (new[] { "Added", "Added", "Removed" }, infos.Select (i => i.EventInfo.Change.ToString ()));
			Assert.Equal ("drop", infos[2].EventInfo.Items.Single ().TagName);

			// a tag's new sync version dirties the manager so the tree is saved, not synced
			var dirtied = new List<FeedNode.FeedNodeChangedEventArgs> ();
			root.FeedNodeChanged += (sender, e) => dirtied.Add (e);
			tags.Tags[0].SyncVersion = 5;
			// A TagInfo outside the manager raises nothing, which the Single below confirms.
			new TagInfo ("elsewhere").SyncVersion = 6;
			Assert.False (dirtied.Single ().NeedSync);
			Assert.Same (tags, dirtied.Single ().FeedNodes.Single ());
		}

		[Fact]
		public void SearchTermChangesDirtyTheRootForSync ()
		{
			var root = new RootNode ();
			var changes = new List<FeedNode.FeedNodeChangedEventArgs> ();
			root.FeedNodeChanged += (sender, e) => changes.Add (e);
			var term = new SearchTerm { Id = Guid.NewGuid (), QueryText = "mono" };

			root.SearchTerms.Add (term);
			root.SearchTerms.Remove (term);

			// Both the add and the remove are reported as Dirtied on the root with NeedSync set.
			Assert.All (changes, e => Assert.True (e.NeedSync && e.EventType == FeedNode.EventType.Dirtied && e.FeedNodes[0] == root));
			// The cast throws if an event carries any other kind of extra information.
			var infos = changes.Select (e => (EventingList<SearchTerm>.EventInfo) e.ExtraInformation).ToArray ();
			Assert.Equal (new[] { "Added", "Removed" }, infos.Select (i => i.Change.ToString ()));
			Assert.Same (term, infos[1].Items.Single ());
		}
	}
}
