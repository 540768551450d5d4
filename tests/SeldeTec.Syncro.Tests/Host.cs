/*
 * Shared scaffolding for the SyncroManager tests. RecordingPolicy counts the delayed syncs a
 * manager asks for instead of running them. SyncServer accepts HTTP posts on a free loopback port,
 * decodes each body as a SyncRequest with SyncroIdentityPolicy, answers with the serialized
 * SyncResponse its function builds, and keeps what it received. Host builds settings and nodes,
 * runs one Synchronise followed by ProcessSyncChanges, and reads the root's journal back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Syncro.Common;
using SeldeTec.Utility.Serialization.Streaming;
using Xunit;

// ConnectivityState and the network throttle are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeldeTec.Syncro.Tests
{
	/// <summary>
	/// A trigger policy that only counts the delayed syncs asked of it; the tests start the syncs.
	/// </summary>
	class RecordingPolicy : ServerSyncTriggerPolicy
	{
		/// <summary>
		/// Raised only through RaiseDelayedSync, so tests compare it with the number of follow-up
		/// syncs the manager requested.
		/// </summary>
		public int DelayedSyncs;

		public override void RaiseDelayedSync()
		{
			DelayedSyncs++;
		}
	}

	/// <summary>
	/// An HttpListener on 127.0.0.1 that reads each SyncRequest and answers the SyncResponse that
	/// Respond builds for it.
	/// </summary>
	sealed class SyncServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly Func<SyncRequest, SyncResponse> _respond;
		public readonly Uri Location = new Uri("http://127.0.0.1:" + FreePort() + "/");
		/// <summary>
		/// Filled from listener callbacks under a lock on Requests, one entry in each list per
		/// answered request, at the same index.
		/// </summary>
		public readonly List<SyncRequest> Requests = new List<SyncRequest>();
		public readonly List<Uri> Urls = new List<Uri>();

		public SyncServer(Func<SyncRequest, SyncResponse> respond)
		{
			_respond = respond;
			_listener.Prefixes.Add(Location.AbsoluteUri);
			_listener.Start();
			_listener.BeginGetContext(Serve, null);
		}

		public static int FreePort()
		{
			// Binding port 0 lets the system pick an unused port, and stopping the probe frees it
			// again so the HttpListener can take it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public int Count
		{
			get { lock (Requests) return Requests.Count; }
		}

		void Serve(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = _listener.EndGetContext(result);
				// Asking for the next request before handling this one keeps the server accepting.
				// Once Dispose closes the listener, EndGetContext throws and the catch ends the
				// loop.
				_listener.BeginGetContext(Serve, null);
			}
			catch (Exception)
			{
				return; // closed
			}
			// The body is copied whole into memory before reading, so the reader works on a
			// complete, seekable stream.
			var body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			body.Position = 0;
			var request = new StreamingReader(body, SyncroIdentityPolicy.Instance).Read<SyncRequest>();
			var answer = new MemoryStream();
			new StreamingWriter(answer, SyncroIdentityPolicy.Instance).Write(_respond(request));
			// The length is set before any body bytes are written, as HttpListenerResponse needs
			// for a reply that is not chunked.
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer.ToArray(), 0, (int)answer.Length);
			context.Response.Close();
			lock (Requests)
			{
				Requests.Add(request);
				Urls.Add(context.Request.Url);
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}

	static class Host
	{
		public static readonly Guid PasswordHash = new Guid("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");

		public static SyncroSettings Settings(Uri server)
		{
			return new SyncroSettings("alice", PasswordHash, server);
		}

		public static SubscriptionNode Subscription(string title)
		{
			return new SubscriptionNode { XmlLink = new Uri("http://" + title.ToLower() + ".example.com/feed"), Title = title };
		}

		public static NewsFeedItemNode Item(string title)
		{
			return new NewsFeedItemNode { Id = Guid.NewGuid(), Title = title };
		}

		public static FolderNode Folder(string title)
		{
			return new FolderNode { Id = Guid.NewGuid(), Title = title };
		}

		/// <summary>
		/// What the application does on its timer: ProcessSyncChanges, returning the message.
		/// </summary>
		public static string Process(SyncroManager sm)
		{
			string message;
			sm.ProcessSyncChanges(out message);
			return message;
		}

		/// <summary>
		/// One sync on its own thread, then the application's ProcessSyncChanges.
		/// </summary>
		public static string Sync(SyncroManager sm)
		{
			// Join waits for the sync thread to end, so Process then sees that sync's results.
			sm.Synchronise(SyncroManager.ExecutionContext.Thread).Join();
			return Process(sm);
		}

		/// <summary>
		/// The records in the journal, read as SyncroManager reads them.
		/// </summary>
		public static List<VersionedItem> Journal(RootNode root)
		{
			var stream = root.JournalingStreamer.Stream;
			// The length is taken once, and the stream is read from the start up to it with a
			// reader that has no policy, matching how records are appended.
			long end = stream.Length;
			stream.Position = 0;
			var reader = new StreamingReader(stream);
			var items = new List<VersionedItem>();
			while (stream.Position != end)
			{
				items.Add(reader.Read<VersionedItem>());
			}
			return items;
		}

		public static string[] Kinds(IEnumerable<VersionedItem> items)
		{
			var kinds = new List<string>();
			foreach (var item in items)
			{
				// GetType().Name gives the bare name of a nested type, so
				// NewsItemChanged.StateChanged appears as "StateChanged".
				kinds.Add(item.GetType().Name);
			}
			return kinds.ToArray();
		}

		public static string[] Titles(FolderNode folder)
		{
			var titles = new List<string>();
			foreach (var node in folder.Children)
			{
				titles.Add(node.Title);
			}
			return titles.ToArray();
		}
	}
}
