using System;
using System.Collections.Generic;
using System.Threading;

namespace SeldeTec.Utility.Net
{
    /// <summary>
    /// A process-wide throttle of network operations: an operation opens a context with its
    /// priority and waits until no operation of a higher priority is running and fewer than
    /// <see cref="MaxRunning"/> operations are running.
    /// </summary>
    public static class AppNetOps
    {
        public enum Priority
        {
            Low,
            Normal,
            AboveNormal
        }

        /// <summary>
        /// The most operations allowed to run at once.
        /// </summary>
        const int MaxRunning = 4;

        static readonly object _lockObject = new object();
        static readonly List<InstanceContext> _open = new List<InstanceContext>();
        static int _running;

        /// <summary>
        /// Opens a context of the given priority; dispose of it when the operation ends.
        /// </summary>
        public static InstanceContext StartInstanceContext(Priority priority)
        {
            var context = new InstanceContext(priority);
            lock (_lockObject)
            {
                _open.Add(context);
            }
            return context;
        }

        public sealed class InstanceContext : IDisposable
        {
            readonly Priority _priority;
            bool _running;

            internal InstanceContext(Priority priority)
            {
                _priority = priority;
            }

            /// <summary>
            /// Waits until this operation is allowed to run.
            /// </summary>
            public void SpinWaitUntilAllowed()
            {
                while (!TryStart())
                {
                    Thread.Sleep(50);
                }
            }

            bool TryStart()
            {
                lock (_lockObject)
                {
                    if (_running)
                        return true;
                    if (AppNetOps._running >= MaxRunning)
                        return false;
                    foreach (var other in _open)
                    {
                        if (other._running && other._priority > _priority)
                            return false;
                    }
                    _running = true;
                    AppNetOps._running++;
                    return true;
                }
            }

            public void Dispose()
            {
                lock (_lockObject)
                {
                    if (_open.Remove(this) && _running)
                        AppNetOps._running--;
                }
            }
        }
    }
}
