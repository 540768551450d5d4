/*
 * Base for sync trigger policies, where subclasses call OnSync. While connected it raises the Sync
 * event; otherwise it subscribes to connectivity changes and raises a general sync once the
 * connection returns. State changes share one lock, and Dispose drops any pending subscription.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;
using SeldeTec.Utility.Monitoring;

namespace SeldeTec.Syncro
{
	public abstract class ServerSyncTriggerPolicy : IDisposable
	{

		#region Nested Types
		public class SyncEventArgs : EventArgs
		{
			public readonly SyncType SyncType;
			public SyncEventArgs(SyncType syncType) { SyncType = syncType; }
		}
		public delegate void SyncEventHandler(object sender, SyncEventArgs e);
		#endregion

		/// <summary>
		/// Raised when a sync request is made. Subclasses call <see cref="OnSync" /> to raise this event. Consumers should
		/// call ServerSyncRequested (the server date will be handed back to all sync managers)
		/// </summary>
		public event SyncEventHandler Sync;

		object _lockObject = new object();
		bool _waitingOnConnectionOpen;

		public abstract void RaiseDelayedSync();

		#region Proteccted Implementations

		protected ServerSyncTriggerPolicy() {
		}

		public virtual void Dispose() {
			lock (_lockObject) {
				WaitOnConnection = false;
			}
		}

		/// <summary>
		/// Must be called by the consumer instances.
		/// </summary>
		internal virtual void ServerSyncRequested() {
		}

		/// <summary>
		/// When disconnected the requested type is not kept, and later requests fold into the one
		/// pending wait, so the reconnect raises AppGeneral even for an AppClosing request.
		/// </summary>
		protected virtual void OnSync(SyncType syncType) {
			lock (_lockObject) {
				if (!WaitOnConnection && ConnectivityState.IsConnected) {
					if (Sync != null)
						Sync(this, new SyncEventArgs(syncType));
				} else if (!WaitOnConnection)
					WaitOnConnection = true;
			}
		}

		void ConnectivityState_ConnectionStateChanged(ConnectivityState.ConnectionStateChangedEventArgs eventArgs) {
			if (eventArgs.IsConnected) {
				lock (_lockObject) {
					if (Sync != null)
						Sync(this, new SyncEventArgs(SyncType.AppGeneral));
					// Clearing the flag unsubscribes this handler, so it acts only on the first
					// reconnect after a wait.
					WaitOnConnection = false;
				}
			}
		}

		bool WaitOnConnection {
			get {
				bool v;
				lock (_lockObject) {
					v = _waitingOnConnectionOpen;
				}
				return v;
			}
			// The subscription follows the flag and changes only when the value changes, so
			// repeated sets never add the handler twice. Taking the lock again here works because
			// C# locks are reentrant for the same thread.
			set {
				lock (_lockObject) {
					if (_waitingOnConnectionOpen != value) {
						_waitingOnConnectionOpen = value;
						if (_waitingOnConnectionOpen)
							ConnectivityState.ConnectionStateChanged += new ConnectivityState.ConnectStateChangedHandler(ConnectivityState_ConnectionStateChanged);
						else
							ConnectivityState.ConnectionStateChanged -= new ConnectivityState.ConnectStateChangedHandler(ConnectivityState_ConnectionStateChanged);
					}
				}
			}
		} 

		#endregion

	}

}
