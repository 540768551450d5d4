using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Syncro.Common;
using SeldeTec.Utility.Monitoring;
using Xunit;

namespace SeldeTec.Syncro.Tests
{
	/// <summary>
	/// DefaultTriggerPolicy on a Windows Forms message loop, as the application runs it.
	/// </summary>
	public class TriggerPolicyTests
	{
		/// <summary>
		/// The path the operating system's network event takes.
		/// </summary>
		internal static void SetConnected(bool connected)
		{
			typeof(ConnectivityState).GetMethod("SetConnected", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { connected });
		}

		/// <summary>
		/// One STA thread for all the tests: Mono's Windows Forms runs timers on the first thread
		/// that uses them.
		/// </summary>
		static readonly BlockingCollection<Action> _uiWork = new BlockingCollection<Action>();

		static TriggerPolicyTests()
		{
			var thread = new Thread(() =>
			{
				foreach (var work in _uiWork.GetConsumingEnumerable())
					work();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		internal static void OnUiThread(Action body)
		{
			Exception failure = null;
			var done = new ManualResetEventSlim();
			_uiWork.Add(() =>
			{
				try
				{
					body();
				}
				catch (Exception e)
				{
					failure = e;
				}
				done.Set();
			});
			done.Wait();
			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();
		}

		/// <summary>
		/// Runs the message loop until done is true; fails after the given seconds.
		/// </summary>
		internal static void Pump(Func<bool> done, double seconds)
		{
			DateTime until = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				Assert.True(DateTime.Now < until, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void SyncsOnTheFirstTickAfterADelayedRequestAndOnClosing()
		{
			OnUiThread(() =>
			{
				SetConnected(true);
				var root = new RootNode { Id = Guid.NewGuid(), Title = "Root", SyncVersion = 1 };
				var raised = new List<SyncType>();
				using (var server = new SyncServer(request => new SyncResponse { ChangeList = new ChangeList { Version = request.ChangeList.Version + 1 } }))
				{
					var policy = new DefaultTriggerPolicy();
					policy.Sync += (sender, e) => raised.Add(e.SyncType);
					var sm = new SyncroManager(Host.Settings(server.Location), root, policy);

					// The first tick starts a sync on the thread pool; the application's
					// ProcessSyncChanges applies the answer.
					Pump(() => server.Count == 1, 10);
					Pump(() => Host.Process(sm) == "" && root.SyncVersion == 2, 10);

					// A journaled edit asks for a delayed sync, which the tick makes itself.
					root.Children.Add(Host.Folder("Mine"));
					Host.Process(sm);
					DateTime asked = DateTime.Now;
					Pump(() => server.Count == 2, 15);
					Assert.InRange((DateTime.Now - asked).TotalSeconds, 9, 15);
					Assert.Equal(new[] { "FolderChanged" }, Host.Kinds(server.Requests[1].ChangeList.ChangedItems));
					Assert.Equal(3, root.SyncVersion);

					sm.Dispose();
				}
				Assert.Equal(new[] { SyncType.AppGeneral, SyncType.AppGeneral, SyncType.AppClosing }, raised.ToArray());
			});
		}

		[Fact]
		public void TriggersAreHeldWhileOfflineAndOneSyncFollowsTheReconnect()
		{
			OnUiThread(() =>
			{
				SetConnected(false);
				var raised = new List<SyncType>();
				var policy = new DefaultTriggerPolicy();
				try
				{
					policy.Sync += (sender, e) => raised.Add(e.SyncType);
					DateTime start = DateTime.Now;
					Pump(() => DateTime.Now - start > TimeSpan.FromSeconds(2.5), 5);
					Assert.Empty(raised);

					SetConnected(true);
					Assert.Equal(new[] { SyncType.AppGeneral }, raised.ToArray());
					start = DateTime.Now;
					Pump(() => DateTime.Now - start > TimeSpan.FromSeconds(1.5), 5);
					Assert.Equal(new[] { SyncType.AppGeneral }, raised.ToArray());
				}
				finally
				{
					SetConnected(true);
					policy.Dispose();
				}
				Assert.Equal(new[] { SyncType.AppGeneral, SyncType.AppClosing }, raised.ToArray());
			});
		}
	}
}
