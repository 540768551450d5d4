using System.IO;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.Journaling
{
    /// <summary>
    /// A journal kept in memory; its type handler saves the journal's bytes with the tree that
    /// holds it (RootNode), and a loaded journal is positioned at its end, ready to append.
    /// </summary>
    [AutoRegisterTypeHandler]
    public sealed class MemoryJournalingStreamer : JournalingStreamer
    {
        private const int _version = 1;
        private MemoryStream _stream = new MemoryStream();

        public override Stream Stream
        {
            get { return _stream; }
        }

        /// <summary>
        /// Called to register the StreamingReader handlers for MemoryJournalingStreamer.
        /// </summary>
        private static void RegisterTypeHandler()
        {
            // Layout: the byte count, then each byte of the journal.
            TypeHandlers.RegisterTypeHandler<MemoryJournalingStreamer>(_version, delegate(StreamingReader reader, object o)
            {
                MemoryJournalingStreamer ret = (o == null) ? new MemoryJournalingStreamer() : (MemoryJournalingStreamer)o;
                ret._stream.SetLength(0);
                for (int count = reader.ReadInt(), i = 0; i < count; i++)
                {
                    ret._stream.WriteByte(reader.ReadByte());
                }
                return ret;
            }, delegate(StreamingWriter writer, object o)
            {
                MemoryJournalingStreamer journal = (MemoryJournalingStreamer)o;
                byte[] content = journal._stream.ToArray();
                writer.Write(content.Length);
                foreach (byte b in content)
                {
                    writer.Write(b);
                }
            });
        }
    }
}
