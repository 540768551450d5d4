/*
 * Holds one feed subscription in the node tree: source and website links, image, description,
 * credentials, filter and display settings, update error state, reputation counters and the
 * NewsItems collection. Nearly every setter compares the new value with the stored one and calls
 * OnFeedDirtied only on a real change. It passes a flag that differs per property, and for the
 * reputation counters also a PriorityFieldChanged value. The Id is derived from XmlLink the first
 * time a link is set on a node that has no Id, and that Id later keys the encryption of the stored
 * username and password. Persistence goes through StreamingReader handlers for versions 3 to 8,
 * each later reader building on an earlier one and appending its new fields; only version 8 has a
 * writer.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility.Security;
using SeldeTec.Utility.Serialization.Streaming;
using System.Security.Cryptography;

namespace SeldeTec.FeedCore.NodeTree
{
    [AutoRegisterTypeHandler]
    public sealed class SubscriptionNode : SharableNode
    {
        /// <summary>
        /// Captured once, when the node is constructed. NextUpdate returns it for a node that has
        /// never updated, so that answer does not move forward with the clock.
        /// </summary>
        private DateTime _now = DateTime.Now;

        /// <summary>
        /// This is the newest stream layout, and RegisterTypeHandler attaches the writer only to
        /// handler 8.
        /// </summary>
        private const int _version = 8;
        /* changes in version 8: encryption of password and username */
        /* changes in version 7: filtering options */
        /* changes in version 6: added reputation fields */
        /* changes in version 5: content display style as a enum instead of a bool */
        /* changes in version 4: added author */


        public enum PriorityFieldChanged
        {
            /// <summary>
            /// The values are distinct bits (1, 2, 4). The counter setters pass them to
            /// OnFeedDirtied to say which reputation field changed.
            /// </summary>
            AccumulatedPointsLocal = 1,
            AccumulatedPointsServer = 2,
            ArticlesPublishedCount = 4
        }

        // Private fields:
        private string _lastUpdateError;
        private int _numberConsecutiveErrors;
        private NodeCollection<NewsFeedItemNode> _newsItems;
        private Uri _xmlLink;
        private Uri _webSiteLink;
        private Uri _image;
        private string _description;
        private ContentDisplayStyle _contentDisplayStyle;
        // reputation stuff
        private bool _priorityVersion = true; // new items have new priority version 
        private Priority _userPrioritySetting;
        private int _accumulatedPointsLocal;
        private int _accumulatedPointsServer;
        private int _articlesPublishedCount;
        private DateTime? _lastPosted = null;
        private DateTime? _lastSuccessfulUpdate;
        /// <summary>
        /// Empty by default, so a node read from a version 3 stream keeps an empty author.
        /// </summary>
        private string _author = string.Empty;
        private string _username;
        private string _password;
        private string _filterExpression;
        private FilterStyle _filterStyle;

        public SubscriptionNode()
        {
            // The collection is created with this node as its owner.
            this._newsItems = new NodeCollection<NewsFeedItemNode>(this);
        }

        /// <summary>
        /// Returns a copy of the current subscription
        /// </summary>
        /// <returns>A new SubscriptionNode</returns>
        public SubscriptionNode Copy()
        {
            // Only the link, credentials, descriptive fields and image carry over; news items,
            // counters, filters and error state start fresh. XmlLink is assigned first in the
            // initializer. The new node's Id is still empty, so it derives its Id from that link
            // before any other property is set.
            return new SubscriptionNode()
            {
                XmlLink = this.XmlLink,
                Username = this.Username,
                Password = this.Password,
                Description = this.Description,
                Title = this.Title,
                Image = this.Image,
                WebSiteLink = this.WebSiteLink
            };
        }

        /// <summary>
        /// The address for the RSS/ATOM/OPML source.
        /// </summary>
        public Uri XmlLink
        {
            get
            {
                return _xmlLink;
            }
            set
            {
                if (!object.Equals(this._xmlLink, value))
                {
                    this._xmlLink = value;
                    // Only a node whose Id is still empty gets an Id from the link's AbsoluteUri
                    // through StringToGuidEncoder. A later link change keeps the first Id, so the
                    // Id and the current link can differ. The assignment writes base.Id to go
                    // around the override, which throws once an Id exists. While the Id is empty
                    // the new value must not be null, because AbsoluteUri is read from it.
                    if (this.Id == Guid.Empty)
                    {
                        base.Id = StringToGuidEncoder.OneOffEncode(value.AbsoluteUri);
                    }
                    this.OnFeedDirtied(true, this);
                }
            }
        }

        public Priority UserPrioritySetting
        {
            get
            {
                return this._userPrioritySetting;
            }
            set
            {
                if (this._userPrioritySetting != value)
                {
                    // Notifies before storing the new value, as the counter setters below also do.
                    this.OnFeedDirtied(true, this);
                    this._userPrioritySetting = value;
                }
            }
        }
        public int AccumulatedPointsLocal
        {
            get
            {
                return this._accumulatedPointsLocal;
            }
            set
            {
                if (this._accumulatedPointsLocal != value)
                {
                    // Uses the three-argument OnFeedDirtied so that listeners learn which counter
                    // changed.
                    this.OnFeedDirtied(true, PriorityFieldChanged.AccumulatedPointsLocal, this);
                    this._accumulatedPointsLocal = value;
                }
            }
        }
        public int AccumulatedPointsServer
        {
            get
            {
                return this._accumulatedPointsServer;
            }
            set
            {
                if (this._accumulatedPointsServer != value)
                {
                    this.OnFeedDirtied(false, PriorityFieldChanged.AccumulatedPointsServer, this);
                    this._accumulatedPointsServer = value;
                }
            }
        }
        public string Username
        {
            get
            {
                return this._username;
            }
            set
            {
                if (this._username != value)
                {
                    // Kept in plain form in memory; the version 8 writer encrypts it with a key
                    // built from Id.
                    this._username = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                if (this._password != value)
                {
                    this._password = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }
        public int ArticlesPublishedCount
        {
            get
            {
                return this._articlesPublishedCount;
            }
            set
            {
                if (this._articlesPublishedCount != value)
                {
                    this.OnFeedDirtied(true, PriorityFieldChanged.ArticlesPublishedCount, this);
                    this._articlesPublishedCount = value;
                }
            }
        }

        /// <summary>
        /// Author (set to site name, but may be overridden by incoming data.)
        /// </summary>
        public string Author
        {
            // There is no setter. In this class the value is filled only by stream reads of
            // version 4 or later.
            get
            {
                return this._author;
            }
        }

        /// <summary>
        /// ID for the site.  This can be set only on a new node, before XmlLink - otherwise a
        /// new ID is composed from XmlLink if needed.
        /// </summary>
        public override Guid Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                // The Id must stay fixed once given, because it is also the key for encrypting
                // the stored username and password.
                if (base.Id != Guid.Empty)
                    throw new InvalidOperationException("Id cannot be set in a subscription node." /* see XmlLink setter */);
                base.Id = value;
            }
        }

        /// <summary>
        /// Website to go to for this news subscription (optional)
        /// </summary>
        public Uri WebSiteLink
        {
            get
            {
                return this._webSiteLink;
            }
            set
            {
                if (!object.Equals(this._webSiteLink, value))
                {
                    this._webSiteLink = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }

        /// <summary>
        /// A URI to a tiny image that is associated with the RSS subscription.
        /// </summary>
        public Uri Image
        {
            get
            {
                return this._image;
            }
            set
            {
                if (!object.Equals(this._image, value))
                {
                    this._image = value;
                    this.OnFeedDirtied(true, this);
                }
            }
        }
        public NodeCollection<NewsFeedItemNode> NewsItems
        {
            get
            {
                return _newsItems;
            }
        }

        public DateTime NextUpdate
        {
            get
            {
                DateTime? lastUpdate = this.LastUpdate;
                // Example: a LastUpdate of 10:00 with an UpdateInterval of 30 minutes gives 10:30.
                // With no LastUpdate, the construction time in _now is returned, so the node is
                // due from the moment it was created.
                if (!lastUpdate.HasValue)
                {
                    return _now;
                }
                return this.LastUpdate.Value + this.UpdateInterval;
            }
        }
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if (this._description != value)
                {
                    this._description = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }
        public override bool Visit(FeedNodeVisitor visitor)
        {
            // Calls the SubscriptionNode overload, which also walks NewsItems. PostVisit runs
            // afterwards even if the walk stopped.
            bool ret = visitor.Visit(this);
            visitor.PostVisit(this);
            return ret;
        }

        /// <summary>
        /// Filtering an RSS feed down to specific items, ignoring non matching items
        /// </summary>
        public string FilterExpression
        {
            get
            {
                return this._filterExpression;
            }
            set
            {
                if (this._filterExpression != value)
                {
                    this._filterExpression = value;
                    this.OnFeedDirtied(true, this);
                }
            }
        }

        /// <summary>
        /// Filtering an RSS feed down to specific items, ignoring non matching items
        /// </summary>
        public FilterStyle FilterStyle
        {
            get
            {
                return this._filterStyle;
            }
            set
            {
                if (this._filterStyle != value)
                {
                    this._filterStyle = value;
                    this.OnFeedDirtied(true, this);
                }
            }
        }

        /// <summary>
        /// A timestamp as to when this subscription node was last posted or published
        /// in the Internet.  Unused for incoming subscriptions.
        /// </summary>
        public DateTime? LastPosted
        {
            get
            {
                return this._lastPosted;
            }
            set
            {
                DateTime? t = value;
                // Change test for nullable times: null to a value, a value to null, or two
                // different values all count as changes, while null to null and equal values do
                // not. Example: 09:00 to 09:00 stays quiet, and 09:00 to null marks the node
                // dirty.
                if ((this._lastPosted.HasValue != t.HasValue) || (this._lastPosted.HasValue && this._lastPosted.GetValueOrDefault() != t.GetValueOrDefault()))
                {
                    this._lastPosted = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }

        /// <summary>
        /// A timestamp as to the last time this subscription node was updated sucessfully.
        /// </summary>
        public DateTime? LastSuccessfulUpdate
        {
            get
            {
                return this._lastSuccessfulUpdate;
            }
            set
            {
                DateTime? t = value;
                // Uses the same nullable change test as LastPosted.
                if ((this._lastSuccessfulUpdate.HasValue != t.HasValue) || (this._lastSuccessfulUpdate.HasValue && this._lastSuccessfulUpdate.GetValueOrDefault() != t.GetValueOrDefault()))
                {
                    this._lastSuccessfulUpdate = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }

        /// <summary>
        /// The default way to display articles within this subscription.
        /// </summary>
        public ContentDisplayStyle ContentDisplayStyle
        {
            get
            {
                return this._contentDisplayStyle;
            }
            set
            {
                if (this._contentDisplayStyle != value)
                {
                    this._contentDisplayStyle = value;
                    this.OnFeedDirtied(true, this);
                }
            }
        }

        /// <summary>
        /// Error message recived from the last attempt to download an RSS/ATOM update
        /// from this server.  Also used for other operations such as connecting to the
        /// community service.
        /// </summary>
        public string LastUpdateError
        {
            get
            {
                return this._lastUpdateError;
            }
            set
            {
                if (this._lastUpdateError != value)
                {
                    this._lastUpdateError = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }

        /// <summary>
        /// A count of the number of times we have attempted to update an RSS feed and
        /// failed in a row.
        /// </summary>
        public int NumberConsecutiveErrors
        {
            get
            {
                return this._numberConsecutiveErrors;
            }
            set
            {
                if (this._numberConsecutiveErrors != value)
                {
                    this._numberConsecutiveErrors = value;
                    this.OnFeedDirtied(false, this);
                }
            }
        }

        internal override void OnChildrenBeingAdded<T>(IEnumerable<T> collection)
        {
            // Adds to ArticlesPublishedCount the number of incoming items not known to be on the
            // server. Every element must be a NewsFeedItemNode, or the cast throws. Example: three
            // items whose HasStateOnServer is true, false and null give a count of 2; while
            // _priorityVersion is false, all three count. The property is set once per batch, so
            // one dirty notification covers the batch, and none is raised when nothing counts.
            int count = 0;
            // Count how many new items are being added.
            foreach (T node in collection)
            {
                FeedNode baseNode = node;
                NewsFeedItemNode newsFeedItem = (NewsFeedItemNode)baseNode;
                if (!_priorityVersion ||
                    !newsFeedItem.HasStateOnServer.HasValue ||
                    !newsFeedItem.HasStateOnServer.Value)
                {
                    count++;
                }
            }

            if (count > 0)
            {
                this.ArticlesPublishedCount += count;
            }
        }

        private static object ReadVersion3(SeldeTec.Utility.Serialization.Streaming.StreamingReader reader, object o)
        {
            // Reads the oldest supported layout: base contents, three links, description, item
            // count and items, two timestamps, error text, error count, then a bool for the
            // display style. Fields are assigned directly, so no dirty notifications fire for them
            // while loading.
            SubscriptionNode ret = (o == null) ? new SubscriptionNode() : (SubscriptionNode)o;
            try
            {
                ret._priorityVersion = false;
                reader.ReadIntoObjectContents<SharableNode>(ret);

                ret._xmlLink = reader.Read<Uri>();
                ret._webSiteLink = reader.Read<Uri>();
                ret._image = reader.Read<Uri>();
                ret._description = reader.Read<String>();

                // PostedNewsItems:
                for (int count = reader.ReadInt(), i = 0; i < count; i++)
                {
                    // Items are parented and added one at a time. The finally block below puts
                    // _priorityVersion back even if a read throws.
                    NewsFeedItemNode item = reader.Read<NewsFeedItemNode>();
                    item.Parent = ret;
                    ret.NewsItems.Add(item);
                }

                ret._lastPosted = reader.Read<DateTime?>();
                ret._lastSuccessfulUpdate = reader.Read<DateTime?>();
                ret._lastUpdateError = reader.Read<String>();
                ret._numberConsecutiveErrors = reader.ReadInt();

                // Version 3 stored only a bool: true maps to WebsiteVersion and false to
                // AutoDetect.
                if (reader.ReadBool())
                {
                    ret._contentDisplayStyle = ContentDisplayStyle.WebsiteVersion;
                }
                else
                {
                    ret._contentDisplayStyle = ContentDisplayStyle.AutoDetect;
                }
            }
            finally
            {
                ret._priorityVersion = true;
            }
            return ret;
        }
        private static object ReadVersion4(SeldeTec.Utility.Serialization.Streaming.StreamingReader reader, object o)
        {
            // Version 4 is the version 3 layout plus a trailing author string.
            SubscriptionNode ret = (SubscriptionNode)SubscriptionNode.ReadVersion3(reader, o);
            try
            {
                ret._priorityVersion = false;
                ret._author = reader.Read<string>();
                return ret;
            }
            finally
            {
                ret._priorityVersion = true;
            }
        }
        private static object ReadVersion5(StreamingReader reader, object o)
        {
            // Does not build on ReadVersion4, because version 5 stores the author before the
            // display style and stores the style as an int rather than a bool, so the whole read
            // is repeated here.
            SubscriptionNode ret = (o == null) ? new SubscriptionNode() : (SubscriptionNode)o;
            try
            {
                ret._priorityVersion = false;
                reader.ReadIntoObjectContents<SharableNode>(ret);

                ret._xmlLink = reader.Read<Uri>();
                ret._webSiteLink = reader.Read<Uri>();
                ret._image = reader.Read<Uri>();
                ret._description = reader.Read<String>();

                // PostedNewsItems:
                for (int count = reader.ReadInt(), i = 0; i < count; i++)
                {
                    NewsFeedItemNode item = reader.Read<NewsFeedItemNode>();
                    item.Parent = ret;
                    ret.NewsItems.Add(item);
                }

                ret._lastPosted = reader.Read<DateTime?>();
                ret._lastSuccessfulUpdate = reader.Read<DateTime?>();
                ret._lastUpdateError = reader.Read<String>();
                ret._numberConsecutiveErrors = reader.ReadInt();
                ret._author = reader.Read<string>();
                int style = reader.ReadInt();
                // The cast does not check its input, so an int outside the named values is kept as
                // is.
                ret._contentDisplayStyle = (ContentDisplayStyle)style;
            }
            finally
            {
                ret._priorityVersion = true;
            }
            return ret;
        }
        private static object ReadVersion6(StreamingReader reader, object o)
        {
            // ReadVersion5 has already restored _priorityVersion in its finally block. The
            // reputation fields read next are stored directly, so _articlesPublishedCount replaces
            // any count built up while items were being added.
            SubscriptionNode ret = (SubscriptionNode)SubscriptionNode.ReadVersion5(reader, o);
            ret._priorityVersion = true;
            ret._userPrioritySetting = (Priority)reader.ReadInt();
            ret._accumulatedPointsLocal = reader.ReadInt();
            ret._accumulatedPointsServer = reader.ReadInt();
            ret._articlesPublishedCount = reader.ReadInt();
            // The filter expression is already part of version 6, while its style arrives only in
            // version 7.
            ret._filterExpression = reader.Read<String>();
            return ret;
        }
        private static object ReadVersion7(StreamingReader reader, object o)
        {
            SubscriptionNode ret = (SubscriptionNode)ReadVersion6(reader, o);
            // Uses the same unchecked enum cast as the display style.
            ret._filterStyle = (FilterStyle)reader.ReadInt();
            return ret;
        }
        /// <summary>
        /// Called to register the StreamingReader handlers for SubscriptionNode.
        /// </summary>
        private static void RegisterTypeHandler()
        {
            // Versions 3 to 7 register a reader only; handler 8 alone is given a writer, so nodes
            // are written in the version 8 layout.
            TypeHandlers.RegisterTypeHandler<SubscriptionNode>(3,
                SubscriptionNode.ReadVersion3, null);
            TypeHandlers.RegisterTypeHandler<SubscriptionNode>(4,
                SubscriptionNode.ReadVersion4, null);
            TypeHandlers.RegisterTypeHandler<SubscriptionNode>(5,
                SubscriptionNode.ReadVersion5, null);
            TypeHandlers.RegisterTypeHandler<SubscriptionNode>(6,
                SubscriptionNode.ReadVersion6, null);
            TypeHandlers.RegisterTypeHandler<SubscriptionNode>(7,
                SubscriptionNode.ReadVersion7, null);
            TypeHandlers.RegisterTypeHandler<SubscriptionNode>(8, delegate(StreamingReader reader, object o)
            {
                SubscriptionNode ret = (SubscriptionNode)ReadVersion7(reader, o);
                // The key comes from the Id string as it stands after the version 7 reads. The
                // writer builds its key from the same string, so decryption works only if the Id
                // round-trips unchanged.
                var encode = new StringEncode(ret.Id.ToString());

                ret._username = encode.DecryptString(reader.Read<String>());
                ret._password = encode.DecryptString(reader.Read<String>());

                return ret;
            }, delegate(StreamingWriter writer, object o)
            {
                SubscriptionNode subscription = (SubscriptionNode)o;
                StringEncode encode = new StringEncode(subscription.Id.ToString());
                // The write order must match ReadVersion5, then ReadVersion6, ReadVersion7 and the
                // version 8 reader, field for field. Inserting a field means adding a new version
                // number with a matching reader.
                writer.WriteObjectContents<SharableNode>(subscription);

                writer.Write<Uri>(subscription._xmlLink);
                writer.Write<Uri>(subscription._webSiteLink);
                writer.Write<Uri>(subscription._image);
                writer.Write<string>(subscription._description);

                // PostedNewsItems:
                writer.Write(subscription.NewsItems.Count);
                foreach (NewsFeedItemNode item in subscription.NewsItems)
                {
                    writer.Write<NewsFeedItemNode>(item);
                }

                writer.Write<DateTime?>(subscription._lastPosted);
                writer.Write<DateTime?>(subscription._lastSuccessfulUpdate);
                writer.Write<string>(subscription._lastUpdateError);
                writer.Write(subscription._numberConsecutiveErrors);
                writer.Write<string>(subscription._author);
                // Enums are written as Int32 to match the ReadInt casts used when reading back.
                writer.Write((Int32)subscription._contentDisplayStyle);

                writer.Write((Int32)subscription._userPrioritySetting);
                writer.Write(subscription._accumulatedPointsLocal);
                writer.Write(subscription._accumulatedPointsServer);
                writer.Write(subscription._articlesPublishedCount);
                writer.Write<string>(subscription._filterExpression);
                writer.Write((int)subscription._filterStyle);

                // The credentials are encrypted and written last, after every plain field,
                // matching the order of the version 8 reader.
                writer.Write<string>(encode.EncryptString(subscription._username));
                writer.Write<string>(encode.EncryptString(subscription._password));
            });
        }
    }
}
