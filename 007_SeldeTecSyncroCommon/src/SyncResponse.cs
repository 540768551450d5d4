using System;
using SeldeTec.Utility.Serialization.Streaming;
using Extensions=SeldeTec.Utility.Serialization.Streaming.StaticStreamSerializer;
namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// A response to a sync request from a client.
    /// </summary>
    /// <remarks>
    /// Contains the items that the client will need to synchronize with in order to bring their
    /// copy up to date.
    /// </remarks>
    [AutoRegisterTypeHandler]
    public sealed class SyncResponse
    {
        /// <summary>
        /// The items to synchronize.
        /// </summary>
        public ChangeList ChangeList = new ChangeList();
        /// <summary>
        /// An error message for the client.
        /// </summary>
        public String ErrorMessage = String.Empty;
        /// <summary>
        /// This flag indicates that the client must start over in the way of a completely
        /// new synchronization.
        /// </summary>
        public Boolean FullSync;
        /// <summary>
        /// The expiry date sent to the client.
        /// </summary>
        public DateTime ExpiryDate;

        /// <summary>
        /// Written as the format version of the response; the reader and writer order below depends
        /// on it.
        /// </summary>
        private static short _version=1;

        /// <summary>
        /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
        /// </summary>
        static void RegisterTypeHandler()
        {
            // Field order on the wire is change list, full-sync flag, error message, expiry date;
            // this differs from the declaration order, and both delegates must keep to it.
            TypeHandlers.RegisterTypeHandler<SyncResponse>(_version,
                delegate(StreamingReader reader, Object o)
                    {
                        return new SyncResponse
                                   {
                                       ChangeList = reader.Read<ChangeList>(),
                                       FullSync = reader.ReadBool(),
                                       ErrorMessage = reader.Read<String>(),
                                       ExpiryDate = reader.Read<DateTime>(),
                                   };
                    },
                delegate(StreamingWriter writer, Object o)
                    {
                        SyncResponse response = (SyncResponse)o;
                        writer.Write(response.ChangeList);
                        writer.Write(response.FullSync);
                        writer.Write(response.ErrorMessage);
                        writer.Write(response.ExpiryDate);
                    });
        }
    }
}
