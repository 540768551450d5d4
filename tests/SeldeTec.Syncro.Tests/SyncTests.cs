/*
 * Runs whole sync cycles of SyncroManager against the test SyncServer, whose reply each test fixes
 * in advance. The tests check what the client posts: path, query, credentials, version and
 * journal. They check how an incremental or full response is applied to the tree, the journal and
 * the sync version, and that a failed sync is reported once and applies nothing. They also check
 * that an added subscription keeps the server's id, that an unreadable journal turns into a
 * full-sync request, and how SyncroSettings goes through the serializer.
 */
using System;
using System.IO;
using System.Linq;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Syncro.Common;
using SeldeTec.Utility.Security;
using SeldeTec.Utility.Serialization.Streaming;
using Xunit;

namespace SeldeTec.Syncro.Tests
{
	public class SyncTests
	{
		/// <summary>
		/// Relies on a new SyncResponse already holding a ChangeList, which it fills with the
		/// version and records given.
		/// </summary>
		static SyncResponse Response(int version, bool fullSync, params VersionedItem[] items)
		{
			var response = new SyncResponse { FullSync = fullSync };
			response.ChangeList.Version = version;
			response.ChangeList.ChangedItems.AddRange(items);
			return response;
		}

		[Fact]
		public void PostsTheJournalAndAppliesTheServersChanges()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 3 };
			FolderNode news = Host.Folder("News"), old = Host.Folder("Old");
			SubscriptionNode a = Host.Subscription("A"), b = Host.Subscription("B");
			NewsFeedItemNode item = Host.Item("One");
			root.Children.Add(news);
			root.Children.Add(old);
			root.Children.Add(b);
			news.Children.Add(a);
			a.NewsItems.Add(item);
			Guid tech = Guid.NewGuid(), termId = Guid.NewGuid();
			var cLink = new Uri("http://c.example.com/feed");
			// The reply moves the client from version 3 to 5 and holds one record for each kind of
			// change to apply. Subscription C's id is OneOffEncode of its address.
			var reply = Response(5, false,
				new FolderChanged { Id = tech, ChangeType = ChangeType.Added, ParentNode = root.Id, Title = "Tech", VersionUpdated = 5 },
				new SubscriptionChangedV2 { Id = StringToGuidEncoder.OneOffEncode(cLink.AbsoluteUri), ChangeType = ChangeType.Added, ParentNode = tech,
					XmlLink = cLink, Title = "C", UserPrioritySetting = 2, ContentDisplayStyle = 2 },
				new SubscriptionChangedV2 { Id = a.Id, ChangeType = ChangeType.Changed, ParentNode = news.Id, XmlLink = a.XmlLink, Title = "A2", UserPrioritySetting = 3 },
				new FolderChanged { Id = old.Id, ChangeType = ChangeType.Removed, ParentNode = root.Id, Title = "Old" },
				new TreeItemMoved { Id = b.Id, NewParentNode = news.Id, NewNextSibling = a.Id },
				new NewsItemChanged.StateChanged(item.Id, NewsItemChanged.State.Read, false, 5),
				new TaggedItemChanged.TagAdded("mono", 5),
				new TaggedItemChanged.TaggedItemAdded { Id = item.Id, Title = "One", ReadState = NewsItemChanged.State.Read },
				new TaggedItemChanged.TaggedItemTagsAdded(item.Id, 5, new[] { "mono" }),
				new PriorityAddEditSearchTerm { Id = termId, SearchTerm = "linux", BoostDirection = 1 },
				new PriorityStateChanged { Id = a.Id, ArticlesPublished = 7, AccumulatedPointsServer = 9 });

			using (var server = new SyncServer(request => reply))
			{
				var sm = new SyncroManager(Host.Settings(server.Location), root, new RecordingPolicy());
				// Set after construction; the request carries this username rather than the one in
				// the settings.
				sm.Username = "bob";
				news.Title = "World";
				b.AccumulatedPointsLocal = 4;
				// Process journals the rename and the local points first, so the sync posts them.
				Host.Process(sm);

				Assert.Equal("", Host.Sync(sm));

				Assert.Equal("/ClientRequests/Syncro/sync.aspx", server.Urls[0].AbsolutePath);
				// The query starts with the root id as u; the value after t= is not checked.
				Assert.StartsWith("?u=" + root.Id + "&t=", server.Urls[0].Query);
				SyncRequest sent = server.Requests[0];
				// Version 3 is the root's SyncVersion before the sync.
				Assert.Equal(new object[] { "bob", Host.PasswordHash, 3 }, new object[] { sent.Username, sent.PasswordHash, sent.ChangeList.Version });
				Assert.Equal(new[] { "FolderChanged", "PriorityStateChanged" }, Host.Kinds(sent.ChangeList.ChangedItems));
				Assert.Equal("World", ((FolderChanged)sent.ChangeList.ChangedItems[0]).Title);
				Assert.Equal(4, ((PriorityStateChanged)sent.ChangeList.ChangedItems[1]).AccumulatedPointsLocal);
			}

			// World keeps the local rename, Old is removed, B has moved into News, and Tech is
			// added last.
			Assert.Equal(new[] { "World", "Tech" }, Host.Titles(root));
			// B sits ahead of A because its NewNextSibling is a.Id, and A took the title A2.
			Assert.Equal(new[] { "B", "A2" }, Host.Titles(news));
			var c = (SubscriptionNode)((FolderNode)root.Children[1]).Children.Single();
			// The values 2 in the record become Priority.Medium and
			// ContentDisplayStyle.WebsiteVersion.
			Assert.Equal(new object[] { "C", tech, Priority.Medium, ContentDisplayStyle.WebsiteVersion },
				new object[] { c.Title, c.Parent.Id, c.UserPrioritySetting, c.ContentDisplayStyle });
			// UserPrioritySetting 3 becomes Priority.Low.
			Assert.Equal(Priority.Low, a.UserPrioritySetting);
			// ArticlesPublished 7 lands in ArticlesPublishedCount, and AccumulatedPointsServer 9
			// is taken as given.
			Assert.Equal(new[] { 7, 9 }, new[] { a.ArticlesPublishedCount, a.AccumulatedPointsServer });
			// The local points sent are now counted on the server.
			Assert.Equal(new[] { 0, 4 }, new[] { b.AccumulatedPointsLocal, b.AccumulatedPointsServer });
			Assert.Equal(ReadState.Read, item.UserReadState);
			Assert.True(root.TaggedItems.Tags.Contains("mono"));
			Assert.Equal(new[] { "mono" }, root.TaggedItems.Find(item.Id).Tags.ToArray());
			SearchTerm term = root.SearchTerms.Single();
			Assert.Equal(new object[] { termId, "linux", PriorityBoostDirection.DownLow }, new object[] { term.Id, term.QueryText, term.PriorityBoostDirection });
			// The root takes the reply's version 5, and the journal, now sent, is emptied.
			Assert.Equal(5, root.SyncVersion);
			Assert.Empty(Host.Journal(root));
		}

		[Fact]
		public void FullSyncRebuildsTheTreeAndJournalsWhatTheServerLacks()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 2 };
			// Gone has a SyncVersion, so it counts as synced; Local has none set.
			var gone = new FolderNode { Id = Guid.NewGuid(), Title = "Gone", SyncVersion = 2 };
			SubscriptionNode local = Host.Subscription("Local");
			root.Children.Add(gone);
			root.Children.Add(local);
			root.TaggedItems.Tags.Add("mono");
			Guid serverRoot = Guid.NewGuid(), tech = Guid.NewGuid(), c = StringToGuidEncoder.OneOffEncode("http://c.example.com/feed");
			// Children before parents: the client puts them in tree order itself.
			var reply = Response(8, true,
				new SubscriptionChangedV2 { Id = c, ChangeType = ChangeType.Added, ParentNode = tech, XmlLink = new Uri("http://c.example.com/feed"), Title = "C" },
				new FolderChanged { Id = tech, ChangeType = ChangeType.Added, ParentNode = serverRoot, Title = "Tech" },
				new FolderChanged { Id = serverRoot, ChangeType = ChangeType.Added, Title = "Server root" });
			var policy = new RecordingPolicy();

			using (var server = new SyncServer(request => reply))
			{
				var sm = new SyncroManager(Host.Settings(server.Location), root, policy);
				Assert.Equal("", Host.Sync(sm));
			}

			// The record with no ParentNode becomes the root: the tree takes its id and title, and
			// the reply's version 8.
			Assert.Equal(new object[] { serverRoot, "Server root", 8 }, new object[] { root.Id, root.Title, root.SyncVersion });
			// The synced folder the server no longer has is removed; the never-synced subscription stays.
			Assert.Equal(new[] { "Local", "Tech" }, Host.Titles(root));
			Assert.Equal(new[] { "C" }, Host.Titles((FolderNode)root.Children[1]));
			var journal = Host.Journal(root);
			// The journal now holds what the server lacks: Local, added again, and the tag mono,
			// which no reply record mentions.
			Assert.Equal(new[] { "SubscriptionChangedV2", "TagAdded" }, Host.Kinds(journal));
			var insert = (SubscriptionChangedV2)journal[0];
			// Local is journaled as an addition under the server's root id, since the local root
			// now has that id.
			Assert.Equal(new object[] { local.Id, ChangeType.Added, serverRoot }, new object[] { insert.Id, insert.ChangeType, insert.ParentNode });
			// One delayed sync is asked so that these records get sent.
			Assert.Equal(1, policy.DelayedSyncs);
		}

		[Theory]
		[InlineData(true, "Wrong password")]
		[InlineData(false, "Synchronisation check failed:")]
		public void AFailedSyncIsShownOnceAndAppliesNothing(bool serverAnswers, string message)
		{
			// Two cases: the server answers with ErrorMessage set, or nothing listens on the port,
			// so the post fails before any reply.
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 1 };
			var reply = Response(9, false, new FolderChanged { Id = Guid.NewGuid(), ChangeType = ChangeType.Added, ParentNode = root.Id, Title = "Theirs" });
			reply.ErrorMessage = "Wrong password";
			var policy = new RecordingPolicy();
			// In the second case server is null, which using accepts and then skips disposing.
			using (var server = serverAnswers ? new SyncServer(request => reply) : null)
			{
				// A port from FreePort is free again once its probe stops, so nothing listens
				// there.
				var location = server != null ? server.Location : new Uri("http://127.0.0.1:" + SyncServer.FreePort() + "/");
				var sm = new SyncroManager(Host.Settings(location), root, policy);
				root.Children.Add(Host.Folder("Mine"));
				Host.Process(sm);

				// The second sync meets the same failure yet reports nothing, so the message
				// appears once. For the retries counted below, Process asks for one delayed sync;
				// when the server is unreachable, each of the two failed syncs asks for another,
				// giving 3.
				Assert.StartsWith(message, Host.Sync(sm));
				Assert.Equal("", Host.Sync(sm));
			}

			Assert.Equal(new[] { "Mine" }, Host.Titles(root));
			// The reply's version 9 and its folder Theirs are not applied.
			Assert.Equal(1, root.SyncVersion);
			// The journaled folder stays for the next attempt.
			Assert.Equal(new[] { "FolderChanged" }, Host.Kinds(Host.Journal(root)));
			// Only the unreachable server asks for a retry.
			Assert.Equal(serverAnswers ? 1 : 3, policy.DelayedSyncs);
		}

		[Fact]
		public void AnAddedThenRemovedFolderTakesItsSubscriptionsWithIt()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 1 };
			Guid brief = Guid.NewGuid();
			// Records are applied in order: Brief is added with S in it, then removed along with
			// S, and Kept is added, so only Kept remains.
			var reply = Response(2, false,
				new FolderChanged { Id = brief, ChangeType = ChangeType.Added, ParentNode = root.Id, Title = "Brief" },
				new SubscriptionChangedV2 { Id = Guid.NewGuid(), ChangeType = ChangeType.Added, ParentNode = brief, XmlLink = new Uri("http://s.example.com/feed"), Title = "S" },
				new FolderChanged { Id = brief, ChangeType = ChangeType.Removed, ParentNode = root.Id, Title = "Brief" },
				new FolderChanged { Id = Guid.NewGuid(), ChangeType = ChangeType.Added, ParentNode = root.Id, Title = "Kept" });

			using (var server = new SyncServer(request => reply))
			{
				var sm = new SyncroManager(Host.Settings(server.Location), root, new RecordingPolicy());
				Assert.Equal("", Host.Sync(sm));
			}

			Assert.Equal(new[] { "Kept" }, Host.Titles(root));
		}

		[Fact]
		public void AnAddedSubscriptionKeepsTheServersIdSoLaterChangesFindIt()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 1 };
			// Its address changed after it was added, so the id no longer follows from the address.
			Guid id = StringToGuidEncoder.OneOffEncode("http://old.example.com/feed");
			var link = new Uri("http://new.example.com/feed");
			// The two replies are served in turn through the answered counter; the second changes
			// the title under the same id.
			var replies = new[] {
				Response(2, false, new SubscriptionChangedV2 { Id = id, ChangeType = ChangeType.Added, ParentNode = root.Id, XmlLink = link, Title = "S" }),
				Response(3, false, new SubscriptionChangedV2 { Id = id, ChangeType = ChangeType.Changed, ParentNode = root.Id, XmlLink = link, Title = "S2" }) };
			int answered = 0;

			using (var server = new SyncServer(request => replies[answered++]))
			{
				var sm = new SyncroManager(Host.Settings(server.Location), root, new RecordingPolicy());
				Assert.Equal("", Host.Sync(sm));
				Assert.Equal("", Host.Sync(sm));
			}

			Assert.Equal(new[] { "S2" }, Host.Titles(root));
			// The node keeps the server's id, not one derived from its current address, so the
			// second reply's change finds it.
			Assert.Equal(id, root.Children[0].Id);
		}

		[Fact]
		public void AnUnreadableJournalIsDroppedAndAFullSyncAsked()
		{
			var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 4 };
			using (var server = new SyncServer(request => Response(4, false)))
			{
				var sm = new SyncroManager(Host.Settings(server.Location), root, new RecordingPolicy());
				// Three bytes that are not a readable record go straight into the journal stream.
				root.JournalingStreamer.Stream.Write(new byte[] { 1, 2, 3 }, 0, 3);

				Assert.Equal("", Host.Sync(sm));

				// Version -1 asks for a full sync, and the unreadable journal sends no records.
				Assert.Equal(-1, server.Requests[0].ChangeList.Version);
				Assert.Empty(server.Requests[0].ChangeList.ChangedItems);
			}
			// The dropped journal stays empty after the sync.
			Assert.Empty(Host.Journal(root));
		}

		[Fact]
		public void SettingsAreSavedAndLoadedThroughTheSerializer()
		{
			var settings = new SyncroSettings("alice", Host.PasswordHash, new Uri("http://127.0.0.1:8080/sync/"));
			var stream = new MemoryStream();
			var writer = new StreamingWriter(stream);
			// A filled settings value and SyncroSettings.Empty are written one after the other to
			// the same stream.
			writer.Write(settings);
			writer.Write(SyncroSettings.Empty);

			stream.Position = 0;
			var reader = new StreamingReader(stream);
			// Assert.Equal compares by equality, so each value read must equal the one written.
			Assert.Equal(settings, reader.Read<SyncroSettings>());
			Assert.Equal(SyncroSettings.Empty, reader.Read<SyncroSettings>());
			// Together the two reads use up exactly the bytes written.
			Assert.Equal(stream.Length, stream.Position);
		}
	}
}
