/*
 * The top of the feed node tree: a folder that also keeps whole-tree state. That state covers sync
 * and news-item update versions, a change journal, per-item read and deleted states, creation,
 * expiry and last-sync dates, tagged items and search terms. Stored data can be read in layouts 2
 * through 6; each reader calls the one for the previous layout and then reads one more field. Only
 * layout 6 has a writer, so anything saved is written in the newest layout. Its Parent cannot be
 * set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using SeldeTec.Utility;
using SeldeTec.Utility.Collections;
using SeldeTec.FeedCore.Journaling;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.NodeTree
{
    [AutoRegisterTypeHandler()]
    public sealed partial class RootNode : FolderNode
    {
        #region Streamer Type Handlers
        const int _version = 6;
        /// <summary>
        /// The read state and deleted flag of one news item, held as an immutable pair.
        /// </summary>
        public struct NewsItemUserState
        {
            public readonly ReadState ReadState;
            public readonly bool IsDeleted;

            public NewsItemUserState(ReadState readState, bool isDeleted)
            {
                ReadState = readState; IsDeleted = isDeleted;
            }
        }
        /// <summary>
        /// Keyed by news item Id. It is streamed as the Id, the read state as an int, and the
        /// deleted flag.
        /// </summary>
        public Dictionary<Guid, NewsItemUserState> OrphanedNewsItemStates = new Dictionary<Guid, NewsItemUserState>();
        private static ReadTypeFromStreamHandler ReadVersion2 = delegate(StreamingReader reader, object o)
        {
            RootNode item = o == null ? new RootNode() : (RootNode)o;
            reader.ReadIntoObjectContents<FolderNode>(item);
            // SyncVersion goes through its setter, so a stored -1 that differs from the current
            // value clears the constructor's journal. The journal read next replaces it anyway.
            item.SyncVersion = reader.ReadInt();
            item.NewsItemUpdateVersion = reader.ReadInt();
            item._memoryJournalingStreamer = reader.Read<MemoryJournalingStreamer>();
            int orphanedCount = reader.ReadInt();
            for (int i = 0; i < orphanedCount; i++)
            {
                Guid id = reader.Read<Guid>();
                ReadState rs = (ReadState)reader.ReadInt();
                bool deleted = reader.ReadBool();
                item.OrphanedNewsItemStates[id] = new NewsItemUserState(rs, deleted);
            }
            // Replaces the creation time the constructor took from DateTime.Now.
            item._dateCreated = reader.ReadDateTime();
            return item;
        };
        private static ReadTypeFromStreamHandler ReadVersion3 = delegate(StreamingReader reader, object o)
        {
            RootNode item = (RootNode)ReadVersion2(reader, o);
            // This reader and the next two set fields directly, so the property setters' dirty
            // notifications do not fire while loading.
            item._expiryDate = reader.Read<DateTime?>();
            return item;
        };
        private static ReadTypeFromStreamHandler ReadVersion4 = delegate(StreamingReader reader, object o)
        {
            RootNode item = (RootNode)ReadVersion3(reader, o);
            item._lastSuccessfulSync = reader.Read<DateTime?>();
            return item;
        };
        private static ReadTypeFromStreamHandler ReadVersion5 = delegate(StreamingReader reader, object o)
        {
            RootNode item = (RootNode)ReadVersion4(reader, o);
            item._taggedItems = reader.Read<TaggedItemManager>();
            // The streamed manager replaces the one built in the constructor, so it must be
            // pointed back at this root.
            item._taggedItems.Parent = item;
            return item;
        };
        private static ReadTypeFromStreamHandler _readvHandler = delegate(StreamingReader reader, object o)
        {
            RootNode item = (RootNode)ReadVersion5(reader, o);
            int count = reader.ReadInt();
            for (int i = 0; i < count; i++)
            {
                // Terms are added through the public list rather than a field, taking the same
                // path as terms added at run time.
                item.SearchTerms.Add(reader.Read<SearchTerm>());
            }
            return item;
        };
        private static WriteTypeToStreamHandler _writeHandler = delegate(StreamingWriter writer, object o)
        {
            RootNode folderNode = (RootNode)o;
            // The write order must match the reader chain field for field: folder contents, the
            // two versions, the journal, orphaned states, creation date, expiry, last sync, tagged
            // items, then the counted search terms. A new field belongs at the end, read by a new
            // version handler that calls the current reader first.
            writer.WriteObjectContents<FolderNode>(folderNode);
            writer.Write(folderNode.SyncVersion);
            writer.Write(folderNode.NewsItemUpdateVersion);
            writer.Write<MemoryJournalingStreamer>(folderNode._memoryJournalingStreamer);
            writer.Write(folderNode.OrphanedNewsItemStates.Count);
            foreach (KeyValuePair<Guid, NewsItemUserState> z in folderNode.OrphanedNewsItemStates)
            {
                writer.Write<Guid>(z.Key);
                writer.Write((int)z.Value.ReadState);
                writer.Write(z.Value.IsDeleted);
            }
            writer.Write(folderNode.DateCreated);
            writer.Write<DateTime?>(folderNode.ExpiryDate);
            writer.Write<DateTime?>(folderNode.LastSuccessfulSync);
            writer.Write<TaggedItemManager>(folderNode.TaggedItems);
            writer.Write(folderNode.SearchTerms.Count);
            foreach (SearchTerm term in folderNode.SearchTerms)
            {
                writer.Write<SearchTerm>(term);
            }
        };
        private static void RegisterTypeHandler()
        {
            // The older layouts are registered with a reader but no writer.
            TypeHandlers.RegisterTypeHandler<RootNode>(2, ReadVersion2, null);
            TypeHandlers.RegisterTypeHandler<RootNode>(3, ReadVersion3, null);
            TypeHandlers.RegisterTypeHandler<RootNode>(4, ReadVersion4, null);
            TypeHandlers.RegisterTypeHandler<RootNode>(5, ReadVersion5, null);
            TypeHandlers.RegisterTypeHandler<RootNode>(_version, _readvHandler, _writeHandler);
        }
        #endregion

        private int _newsUpdateVersion;
        private EventingList<SearchTerm> _searchTerms = new EventingList<SearchTerm>();
        private MemoryJournalingStreamer _memoryJournalingStreamer = new MemoryJournalingStreamer();
        private DateTime _dateCreated = DateTime.Now;
        private DateTime? _lastSuccessfulSync = null;
        private DateTime? _expiryDate = null;
        public RootNode()
        {
            _taggedItems = new TaggedItemManager();
            _taggedItems.Parent = this;
            _searchTerms.DataChanged += new EventHandler<EventingList<SearchTerm>.EventInfo>(_searchTerms_DataChanged);
        }
        public override int SyncVersion
        {
            get
            {
                return base.SyncVersion;
            }
            set
            {
                // The setter acts only on a change, and setting -1 also clears the journal.
                // Example: going from 5 to -1 clears it, while -1 to -1 does nothing.
                if (this.SyncVersion != value)
                {
                    base.SyncVersion = value;
                    if (base.SyncVersion == -1)
                        this._memoryJournalingStreamer.Clear();
                }
            }
        }
        public EventingList<SearchTerm> SearchTerms
        {
            get { return _searchTerms; }
        }
        public DateTime? LastSuccessfulSync
        {
            get { return _lastSuccessfulSync; }
            set
            {
                // Unlike ExpiryDate, this marks the root dirty even when the value is unchanged.
                _lastSuccessfulSync = value;
                this.OnFeedDirtied(false, new FeedNode[] { this });
            }
        }
        public int NewsItemUpdateVersion
        {
            get
            {
                return _newsUpdateVersion;
            }
            set
            {
                // No dirty notification is raised here.
                _newsUpdateVersion = value;
            }
        }

        public JournalingStreamer JournalingStreamer
        {
            get
            {
                return _memoryJournalingStreamer;
            }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
        }

        public DateTime? ExpiryDate
        {
            get { return _expiryDate; }
            set
            {
                if (_expiryDate != value)
                {
                    _expiryDate = value;
                    this.OnFeedDirtied(false, new FeedNode[] { this });
                }
            }
        }
        private TaggedItemManager _taggedItems;
        public TaggedItemManager TaggedItems
        {
            get
            {
                return _taggedItems;
            }
        }
        public override FeedNode Parent
        {
            get
            {
                return base.Parent;
            }
            protected internal set
            {
                // The setter always throws. Any NodeCollection insert sets Parent, so adding a
                // root as a child fails.
                throw new NotSupportedException("Root nodes parent property cannot be set.");
            }
        }

        public void UpdateSyncVersions()
        {
            FeedNodeVisitorDelegate del = new FeedNodeVisitorDelegate();
            del.VisitFeedNode = delegate(FeedNode feedNode)
            {
                // Nodes still at -1 take the root's current SyncVersion; all others keep theirs.
                // Example: with the root at 12, a node at -1 becomes 12 and a node at 7 stays 7.
                if (feedNode.SyncVersion == -1)
                    feedNode.SyncVersion = this.SyncVersion;
                return true;
            };
            this.Visit(del);
        }

        public Dictionary<Guid, NewsItemUserState> GetNewsItemStates()
        {
            // A new map on each call, holding the read state and deleted flag of each news item
            // the walk reaches, keyed by Id.
            Dictionary<Guid, NewsItemUserState> map = new Dictionary<Guid, NewsItemUserState>();
            FeedNodeVisitorDelegate del = new FeedNodeVisitorDelegate();
            del.VisitNewsFeedItemNode = delegate(NewsFeedItemNode node)
            {
                map[node.Id] = new NewsItemUserState(node.UserReadState, node.IsUserDeleted);
                return true;
            };
            this.Visit(del);
            return map;
        }
    }
}
