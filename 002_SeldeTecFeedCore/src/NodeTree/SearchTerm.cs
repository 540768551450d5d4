using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.NodeTree
{
    /// <summary>
    /// A saved search whose matching articles get their priority boosted up or down; the root
    /// node holds the list (RootNode.SearchTerms), and the sync server shares it by Id.
    /// </summary>
    [AutoRegisterTypeHandler]
    public sealed class SearchTerm
    {
        private const Int32 _version = 1;

        private Guid _id;
        private String _queryText;
        private PriorityBoostDirection _priorityBoostDirection;

        /// <summary>
        /// Integer that goes up with each change to the term, used for syncing.
        /// </summary>
        private Int32 _syncVersion = -1;

        public SearchTerm()
        {
        }

        public Guid Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public String QueryText
        {
            get { return this._queryText; }
            set { this._queryText = value; }
        }

        public PriorityBoostDirection PriorityBoostDirection
        {
            get { return this._priorityBoostDirection; }
            set { this._priorityBoostDirection = value; }
        }

        public Int32 SyncVersion
        {
            get { return this._syncVersion; }
            set { this._syncVersion = value; }
        }

        public override string ToString()
        {
            return this.QueryText;
        }

        /// <summary>
        /// Called to register the StreamingReader handlers for SearchTerm.
        /// </summary>
        private static void RegisterTypeHandler()
        {
            // Reader and writer both use the order id, query text, boost direction, sync version.
            TypeHandlers.RegisterTypeHandler<SearchTerm>(_version, delegate(StreamingReader reader, object o)
            {
                SearchTerm ret = (o == null) ? new SearchTerm() : (SearchTerm)o;
                ret._id = reader.Read<Guid>();
                ret._queryText = reader.Read<String>();
                ret._priorityBoostDirection = (PriorityBoostDirection)reader.ReadByte();
                ret._syncVersion = reader.ReadInt();
                return ret;
            }, delegate(StreamingWriter writer, object o)
            {
                SearchTerm term = (SearchTerm)o;
                writer.Write<Guid>(term._id);
                writer.Write<String>(term._queryText);
                writer.Write((byte)term._priorityBoostDirection);
                writer.Write(term._syncVersion);
            });
        }
    }
}
