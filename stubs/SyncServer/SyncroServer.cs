// Stands in for the sync server that SyncroManager talks to, which is outside code not available
// here: answers the client's sync page over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using SeldeTec.Syncro.Common;
using SeldeTec.Utility.Serialization.Streaming;

namespace SyncServer
{
	/// <summary>
	/// Listens on http://127.0.0.1:&lt;port&gt;/ and answers POST
	/// ClientRequests/Syncro/sync.aspx?u=…&amp;t=…&amp;v=…: the body is a SyncRequest, the answer a
	/// SyncResponse, both in the stream format with SyncroIdentityPolicy. Accounts are kept in
	/// memory while it runs; the first request of a user name opens its account.
	/// </summary>
	public sealed class SyncroServer : IDisposable
	{
		public const string SyncPage = "/ClientRequests/Syncro/sync.aspx";

		/// <summary>
		/// Where each request is reported; nowhere unless set.
		/// </summary>
		public TextWriter Log = TextWriter.Null;

		private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
		private HttpListener _listener;
		private Thread _thread;

		public void Start(int port)
		{
			this._listener = new HttpListener();
			this._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			this._listener.Start();
			this._thread = new Thread(Listen) { IsBackground = true, Name = "SyncServer" };
			this._thread.Start();
		}

		public void Stop()
		{
			if (this._listener != null)
			{
				this._listener.Close();
				this._thread.Join();
				this._listener = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Answers one request: the password hash must be the one the account was opened with.
		/// </summary>
		public SyncResponse Sync(SyncRequest request)
		{
			lock (this._accounts)
			{
				Account account;
				if (!this._accounts.TryGetValue(request.Username, out account))
				{
					account = new Account(request.Username, request.PasswordHash);
					this._accounts.Add(request.Username, account);
				}
				int brought = request.ChangeList.ChangedItems.Count;
				SyncResponse response = account.Answer(request);
				if (response.ErrorMessage != String.Empty)
					this.Log.WriteLine("{0}: refused: {1}", request.Username, response.ErrorMessage);
				else
					this.Log.WriteLine("{0}: {1} records at version {2}; answered {3} records{4} at version {5}", request.Username, brought,
						request.ChangeList.Version, response.ChangeList.ChangedItems.Count, response.FullSync ? " (full sync)" : "", response.ChangeList.Version);
				return response;
			}
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = this._listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}

				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					this.Log.WriteLine("Request failed: {0}", e.Message);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != SyncPage)
			{
				context.Response.StatusCode = (int)HttpStatusCode.NotFound;
				return;
			}

			var body = new MemoryStream();
			try
			{
				var request = new StreamingReader(context.Request.InputStream, SyncroIdentityPolicy.Instance).Read<SyncRequest>();
				new StreamingWriter(body, SyncroIdentityPolicy.Instance).Write(Sync(request));
			}
			catch (Exception e)
			{
				this.Log.WriteLine("Bad request: {0}", e.Message);
				context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
				return;
			}

			context.Response.ContentType = "binary/octet-stream";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
		}
	}
}
