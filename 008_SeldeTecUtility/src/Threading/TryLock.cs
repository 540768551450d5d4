using System;
using System.Threading;

namespace SeldeTec.Utility.Threading
{
    /// <summary>
    /// Runs code under a lock only when the lock can be taken without waiting.
    /// </summary>
    public static class TryLock
    {
        /// <summary>
        /// Runs <paramref name="body"/> under the lock of <paramref name="lockObject"/> when it is
        /// free (or already held by this thread); otherwise skips it.
        /// </summary>
        public static void Lock(object lockObject, Action body)
        {
            Lock(lockObject, body, null);
        }

        /// <summary>
        /// Runs <paramref name="body"/> under the lock of <paramref name="lockObject"/> when it is
        /// free (or already held by this thread); otherwise runs <paramref name="busy"/>, if given,
        /// without the lock.
        /// </summary>
        public static void Lock(object lockObject, Action body, Action busy)
        {
            if (Monitor.TryEnter(lockObject))
            {
                try
                {
                    body();
                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }
            else if (busy != null)
            {
                busy();
            }
        }
    }
}
