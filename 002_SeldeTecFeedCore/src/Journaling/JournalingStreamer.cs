using System.IO;

namespace SeldeTec.FeedCore.Journaling
{
    /// <summary>
    /// Holds the journal of changes waiting to be synced: records are appended to Stream, which
    /// is seekable, readable and writable, and read back from its start.
    /// </summary>
    public abstract class JournalingStreamer
    {
        public abstract Stream Stream { get; }

        /// <summary>
        /// Empties the journal; the next record is written at the start.
        /// </summary>
        public virtual void Clear()
        {
            this.Stream.SetLength(0);
        }
    }
}
