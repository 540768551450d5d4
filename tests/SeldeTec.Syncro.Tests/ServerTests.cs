/*
 * Runs SyncroManager against SyncroServer on a free loopback port. Two devices that start empty
 * converge through it while DefaultTriggerPolicy drives their syncs as the UI thread is pumped. A
 * device with the right username but a wrong password hash is refused, and neither its own state
 * nor the account's changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeTec.FeedCore.NodeTree;
using SyncServer;
using Xunit;

namespace SeldeTec.Syncro.Tests
{
	/// <summary>
	/// Devices syncing through the server stand-in of stubs/SyncServer.
	/// </summary>
	public class ServerTests
	{
		[Fact]
		public void TwoDevicesSyncThroughTheServer()
		{
			TriggerPolicyTests.OnUiThread(() =>
			{
				TriggerPolicyTests.SetConnected(true);
				var managers = new List<SyncroManager>();
				// The application's timer: ProcessSyncChanges on every device, no message expected.
				Action<Func<bool>> pumpUntil = done => TriggerPolicyTests.Pump(() =>
				{
					// Every pump round runs ProcessSyncChanges on every device and asserts an
					// empty message, so any sync error fails the test at once.
					foreach (var sm in managers)
						Assert.Equal("", Host.Process(sm));
					return done();
				}, 20);

				// SyncServer here resolves to the test class declared in this namespace, which is
				// found before the global SyncServer namespace, so this is its free-port probe.
				int port = SyncServer.FreePort();
				var location = new Uri("http://127.0.0.1:" + port + "/");
				using (var server = new SyncroServer())
				{
					server.Start(port);
					try
					{
						// A, new and empty: the first tick's full sync, then a second one with A's root.
						var rootA = new RootNode { Id = Guid.NewGuid(), Title = "Home" };
						var policyA = new DefaultTriggerPolicy();
						managers.Add(new SyncroManager(Host.Settings(location), rootA, policyA));
						pumpUntil(() => rootA.SyncVersion == 1);

						FolderNode news = Host.Folder("News");
						SubscriptionNode alpha = Host.Subscription("Alpha"), beta = Host.Subscription("Beta");
						NewsFeedItemNode item = Host.Item("One");
						rootA.Children.Add(news);
						news.Children.Add(alpha);
						alpha.NewsItems.Add(item);
						rootA.Children.Add(beta);
						item.UserReadState = ReadState.Read;
						rootA.TaggedItems.Tags.Add("mono");
						rootA.TaggedItems.TagItem(item, "mono");
						// All of these edits go up in one sync, which brings A to version 2.
						pumpUntil(() => rootA.SyncVersion == 2);

						// B, new and empty: one full sync brings A's tree.
						var rootB = new RootNode { Id = Guid.NewGuid(), Title = "Second" };
						managers.Add(new SyncroManager(Host.Settings(location), rootB, new DefaultTriggerPolicy()));
						pumpUntil(() => rootB.SyncVersion == 2);
						Assert.Equal(new object[] { rootA.Id, "Home" }, new object[] { rootB.Id, rootB.Title });
						Assert.Equal(new[] { "News", "Beta" }, Host.Titles(rootB));
						var newsB = (FolderNode)rootB.Children[0];
						Assert.Equal(new[] { "Alpha" }, Host.Titles(newsB));
						// Item One's read state reaches B keyed by its id in
						// OrphanedNewsItemStates, not on a node.
						Assert.Equal(ReadState.Read, rootB.OrphanedNewsItemStates[item.Id].ReadState);
						Assert.True(rootB.TaggedItems.Tags.Contains("mono"));
						Assert.Equal(new[] { "mono" }, rootB.TaggedItems.Find(item.Id).Tags.ToArray());
						// Changes B received from the server are not journaled back for sending.
						Assert.Empty(Host.Journal(rootB));

						// B renames, moves and removes; its delayed sync sends them.
						FeedNode betaB = rootB.Children[1];
						newsB.Title = "World";
						rootB.MoveIntoThisFolder(newsB.Children[0]);
						rootB.Children.Remove(betaB);
						pumpUntil(() => rootB.SyncVersion == 3);

						// A's next sync brings them.
						policyA.RaiseDelayedSync();
						pumpUntil(() => rootA.SyncVersion == 3);
						Assert.Equal(new[] { "Alpha", "World" }, Host.Titles(rootA));
						// The folder object A already had is renamed in place, not replaced, and
						// Alpha has moved out of it to the root.
						Assert.Same(news, rootA.Children[1]);
						Assert.Empty(news.Children);
						Assert.Empty(Host.Journal(rootA));
					}
					finally
					{
						// Disposing in finally stops the managers before the server is disposed,
						// even when an assertion fails.
						foreach (var sm in managers)
							sm.Dispose();
					}
				}
			});
		}

		[Fact]
		public void AWrongPasswordHashIsRefusedAndChangesNothing()
		{
			int port = SyncServer.FreePort();
			var location = new Uri("http://127.0.0.1:" + port + "/");
			using (var server = new SyncroServer())
			{
				server.Start(port);
				var owner = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 0 };
				var ownerSm = new SyncroManager(Host.Settings(location), owner, new RecordingPolicy());
				owner.Children.Add(Host.Folder("Mine"));
				Host.Process(ownerSm);
				// The owner's first sync takes the account from version 0 to 1.
				Assert.Equal("", Host.Sync(ownerSm));

				var other = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 0 };
				// Same username, random password hash.
				var otherSm = new SyncroManager(new SyncroSettings("alice", Guid.NewGuid(), location), other, new RecordingPolicy());
				other.Children.Add(Host.Folder("Theirs"));
				Host.Process(otherSm);

				Assert.Equal("The password for the account \"alice\" is not correct.", Host.Sync(otherSm));
				// The refused device keeps version 0 and its FolderChanged for a later attempt.
				Assert.Equal(new object[] { 0, "FolderChanged" }, new object[] { other.SyncVersion, Host.Kinds(Host.Journal(other)).Single() });

				// The account holds nothing of the refused request.
				Assert.Equal("", Host.Sync(ownerSm));
				Assert.Equal(new[] { "Mine" }, Host.Titles(owner));
				Assert.Equal(1, owner.SyncVersion);
			}
		}
	}
}
