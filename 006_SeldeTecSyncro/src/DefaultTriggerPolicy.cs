/*
 * Decides when to ask for a sync by polling once a second from a Windows Forms timer. It covers a
 * one-off delayed sync, a sync when user input resumes after an idle stretch, and a closing sync
 * on disposal. An above-normal priority context opened in the constructor is held until the first
 * server sync request is seen.
 */
using System;
using System.Windows.Forms;
using SeldeTec.Utility.Monitoring;
using SeldeTec.Utility.Serialization.Streaming;
using SeldeTec.Utility.Net;

namespace SeldeTec.Syncro
{
	public class DefaultTriggerPolicy : ServerSyncTriggerPolicy, IDisposable
	{

		const int _lastInputTriggerInterval = 300;

		bool _needSync;
		bool _disposed;
		bool _initialSyncRequestMade;
		AppNetOps.InstanceContext _initialWaitPriority;
		/// <summary>
		/// Starting at the current time makes the first tick raise a sync.
		/// </summary>
		DateTime? _nextSyncTime = DateTime.Now;
		Timer _timer;

		public DefaultTriggerPolicy() {
			_initialWaitPriority = AppNetOps.StartInstanceContext(AppNetOps.Priority.AboveNormal);
			_timer = new Timer();
			_timer.Interval = 1000;
			_timer.Tick += new EventHandler(_timer_Tick);
			_timer.Enabled = true;
		}

		internal override void ServerSyncRequested() {
			_initialSyncRequestMade = true;
		}

		public override void RaiseDelayedSync() {
			// This only moves the deadline earlier: a sync already due in 4 seconds is kept, and
			// with none pending the deadline becomes now plus 10 seconds.
			var waitingUntil = DateTime.Now + new TimeSpan(0, 0, 10);

			if (!_nextSyncTime.HasValue || waitingUntil < _nextSyncTime)
				_nextSyncTime = waitingUntil;
		}

		void _timer_Tick(object sender, EventArgs e) {
			if (_initialSyncRequestMade && _initialWaitPriority != null) {
				_initialWaitPriority.Dispose();
				_initialWaitPriority = null;
			}

			// Wait on next sync time
			if (_nextSyncTime.HasValue && DateTime.Now >= _nextSyncTime.Value) {
				_nextSyncTime = null;
				OnSync(SyncType.AppGeneral);
			}

			// Input idle above 300 arms the flag, and the next tick reading under 300 raises one
			// sync and disarms it; for example, 350 then 10.
			if (UserActivity.LastInputTime > _lastInputTriggerInterval)
				_needSync = true;

			if (_needSync && UserActivity.LastInputTime < _lastInputTriggerInterval) {
				_needSync = false;
				OnSync(SyncType.AppGeneral);
			}
		}

		public override void Dispose() {
			if (!_disposed) {
				// The closing sync is raised before the timer and priority context are released.
				OnSync(SyncType.AppClosing);
				_timer.Enabled = false;
				_timer.Tick -= new EventHandler(_timer_Tick);
				_timer.Dispose();
				_timer = null;
				if (_initialWaitPriority != null) {
					_initialWaitPriority.Dispose();
					_initialWaitPriority = null;
				}

				base.Dispose();

				_disposed = true;
			}
		}

	}

}
