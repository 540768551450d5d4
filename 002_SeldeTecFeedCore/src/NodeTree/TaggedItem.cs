/*
 * A copy of a news item the user has tagged, kept under a TaggedItemManager rather than under its
 * subscription. It carries the tag list, a user comment, a community post id, and the source
 * subscription's title and website link. The copy constructor snapshots an existing
 * NewsFeedItemNode and its parent subscription, and every constructor path hooks the tag list to a
 * change handler. Marking the item deleted removes it from the manager. Stream versions 1 and 2
 * are readable, and only version 2 is written.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility.Serialization.Streaming;
using SeldeTec.Utility.Collections;
namespace SeldeTec.FeedCore.NodeTree
{
    /// <summary>
    /// Represents an outgoing message for community
    /// synchronization to a SubscriptionNode.
    /// </summary>
    [AutoRegisterTypeHandler]
    public partial class TaggedItem : NewsFeedItemNode
    {
        private const int _version =
            2;
            /* changes in version 2: 
             * adding comment
             * adding community post id */


        public class TagsAdded
        {
            public readonly String[] TagNames;
            /// <summary>
            /// Wraps an array of tag names; TagsRemoved below has the same shape.
            /// </summary>
            public TagsAdded(String[] tagNames)
            {
                this.TagNames = tagNames;
            }
        }
        public class TagsRemoved
        {
            public readonly String[] TagNames;
            public TagsRemoved(String[] tagNames)
            {
                this.TagNames = tagNames;
            }
        }

        private String _subscriptionTitle;
        private Uri _subscriptionWebsiteLink;
        private EventingList<string> _tags;
        private String _comment;
        private Nullable<Int32> _communityPostId = null;

        public TaggedItem()
        {
            this._tags = new EventingList<string>();
            // The copy constructor chains here and the stream readers call the default
            // constructor, so every instance reacts to DataChanged.
            this._tags.DataChanged += new EventHandler<EventingList<string>.EventInfo>(_tags_DataChanged);
        }

        public TaggedItem(NewsFeedItemNode itemToCopy)
            : this()
        {
            this.Id = itemToCopy.Id;
            this.Title = itemToCopy.Title;
            this.Description = itemToCopy.Description;
            this.UserReadState = itemToCopy.UserReadState;
            this.Link = itemToCopy.Link;
            DateTime? publicationDate = itemToCopy.PublicationDate;
            // A missing publication date is replaced by the current time, so every copy ends up
            // with a date.
            this.PublicationDate = publicationDate.HasValue ? publicationDate.GetValueOrDefault() : DateTime.Now;

            // The title and website link are copied as values, so later changes to the
            // subscription do not reach this item.
            if (itemToCopy.ParentSubscription != null)
            {
                this._subscriptionTitle = itemToCopy.ParentSubscription.Title;
                this._subscriptionWebsiteLink = itemToCopy.ParentSubscription.WebSiteLink;
            }
        }

        private TaggedItemManager Parent
        {
            get
            {
                // Hides the base Parent with a cast, which throws InvalidCastException if the item
                // sits under anything other than a TaggedItemManager.
                return (TaggedItemManager)base.Parent;
            }
        }

        public string Comment
        {
            get
            {
                return this._comment;
            }
            set
            {
                if (this._comment != value)
                {
                    this._comment = value;
                    // Unlike CommunityPostId and the subscription fields, a comment change marks
                    // the item dirty.
                    this.OnFeedDirtied(true, this);
                }
            }
        }

        /// <summary>
        /// If this item is published to the community, this variable
        /// contains a temporary id (internal use only).  It is used
        /// for linking comments back to their proper item.
        /// </summary>
        public Nullable<Int32> CommunityPostId
        {
            get
            { return this._communityPostId; }
            set
            { this._communityPostId = value; }
        }

        public override bool IsUserDeleted
        {
            get
            {
                return base.IsUserDeleted;
            }
            set
            {
                base.IsUserDeleted = value;

                // Reads back through the getter, so removal follows whatever the base stored. The
                // item must have a TaggedItemManager parent at this point, or the removal call
                // fails.
                if (this.IsUserDeleted)
                {
                    Parent.RemoveChildFromList(this);
                }
            }
        }

        public String SubscriptionTitle
        {
            get { return this._subscriptionTitle; }
            set { this._subscriptionTitle = value; }
        }

        public Uri SubscriptionWebsiteLink
        {
            get { return this._subscriptionWebsiteLink; }
            set { this._subscriptionWebsiteLink = value; }
        }

        public EventingList<string> Tags
        {
            get
            {
                return this._tags;
            }
        }

        public bool HasTag(string tag)
        {
            // Only the argument is trimmed and stored tags are compared as stored, so " news "
            // finds "news" but would not find a stored " news". A null tag throws.
            tag = tag.Trim();
            return this.Tags.IndexOf(tag) != -1;
        }

        public override bool Visit(FeedNodeVisitor visitor)
        {
            // Resolves to the TaggedItem overload; PostVisit runs whatever that returns.
            bool ret = visitor.Visit(this);
            visitor.PostVisit(this);
            return ret;
        }

        private static object ReadVersion1(StreamingReader reader, object o)
        {
            TaggedItem ret = (o == null) ? new TaggedItem() : (TaggedItem)o;
            reader.ReadIntoObjectContents<NewsFeedItemNode>(ret);

            ret._subscriptionTitle = reader.Read<String>();
            ret._subscriptionWebsiteLink = reader.Read<Uri>();

            // Tags are added through the list, so DataChanged fires once per tag while loading.
            for (int count = reader.ReadInt(), i = 0; i < count; i++)
            {
                string tag = reader.Read<string>();
                ret.Tags.Add(tag);
            }

            // version 1 has no community or comment stuff...

            return ret;
        }
        /// <summary>
        /// Called to register the StreamingReader handlers for TaggedItem.
        /// </summary>
        private static void RegisterTypeHandler()
        {
            TypeHandlers.RegisterTypeHandler<TaggedItem>(
                1,
                TaggedItem.ReadVersion1, null);
            // Version 2 is version 1 plus the comment and post id. The comment goes through its
            // setter, so it can mark the item dirty during loading.
            TypeHandlers.RegisterTypeHandler<TaggedItem>((short)2,
                delegate(StreamingReader reader, object o)
                {
                    TaggedItem ret = (TaggedItem)TaggedItem.ReadVersion1(reader, o);
                    ret.Comment = reader.Read<String>();
                    ret.CommunityPostId = reader.Read<Int32?>();
                    return ret;
                },
                delegate(StreamingWriter writer, object o)
                {
                    TaggedItem taggedItem = (TaggedItem)o;
                    // The field order must mirror ReadVersion1, followed by the two version 2
                    // fields.
                    writer.WriteObjectContents<NewsFeedItemNode>(taggedItem);
                    writer.Write<String>(taggedItem._subscriptionTitle);
                    writer.Write<Uri>(taggedItem._subscriptionWebsiteLink);
                    writer.Write(taggedItem.Tags.Count);
                    foreach (String tagName in taggedItem.Tags)
                    {
                        writer.Write<String>(tagName);
                    }
                    writer.Write<String>(taggedItem.Comment);
                    writer.Write<Nullable<Int32>>(taggedItem.CommunityPostId);
                });
        }

    }
}
