using System;
using SeldeTec.Utility.Serialization.Streaming;
using Extensions = SeldeTec.Utility.Serialization.Streaming.StaticStreamSerializer;
namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// A request from the client asking for a synchronization.
    /// </summary>
    /// <remarks>
    /// We need to send the username and password as well as the items to be synchronized.
    /// </remarks>
    [AutoRegisterTypeHandler]
    public sealed class SyncRequest
    {
        /// <summary>
        /// The username of the user wishing to synchronize.
        /// </summary>
        public string Username;
        /// <summary>
        /// The password hash of the user wishing to synchronize.
        /// </summary>
        public Guid PasswordHash;
        /// <summary>
        /// The items to synchronize.
        /// </summary>
        public ChangeList ChangeList;
        
        /// <summary>
        /// Written as the format version of this type when it is registered; the field order in
        /// both handlers below is tied to this number, so a change in layout needs a new version.
        /// </summary>
        private static short _version = 1;

        /// <summary>
        /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
        /// </summary>
        static void RegisterTypeHandler()
        {
            // The writer must emit fields in exactly the order the reader consumes them: username,
            // password hash, then change list. Reordering either side alone corrupts every
            // request.
            TypeHandlers.RegisterTypeHandler<SyncRequest>(_version,
                delegate(StreamingReader reader, Object o)
                    {
                        return new SyncRequest
                                   {
                                       Username = reader.Read<String>(),
                                       PasswordHash = reader.Read<Guid>(),
                                       ChangeList = reader.Read<ChangeList>(),
                                   };
                    },
                delegate(StreamingWriter writer, Object o)
                    {
                        SyncRequest request = (SyncRequest)o;
                        writer.Write(request.Username);
                        writer.Write(request.PasswordHash);
                        writer.Write(request.ChangeList);
                    });
        }
    }
}
