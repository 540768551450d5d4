/*
 * Keeps a set of tagged news items keyed by their Guid Id, together with a list of default tags,
 * and reports changes through the base node's inserted, deleted and dirtied notifications. TagItem
 * creates a TaggedItem or merges new tags into an existing one. RemoveTag strips a tag from every
 * child and deletes the children left with no tags. The manager listens to the static
 * TagInfo.Changed event, so edits to one of its own tags mark it dirty. Persistence goes through
 * stream type handlers: version 1 stores tags as plain strings and version 2 as TagInfo objects,
 * and only version 2 can be written.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility.Serialization.Streaming;
using SeldeTec.Utility.Collections;

namespace SeldeTec.FeedCore.NodeTree
{
    #region TaggedItemManager class
    [AutoRegisterTypeHandler]
    public sealed partial class TaggedItemManager : SharableNode
    {
        #region TagsEventInfo class
        public class TagsEventInfo
        {
            public TagsEventInfo(EventingList<TagInfo>.EventInfo eventInfo)
            {
                this.EventInfo = eventInfo;
            }

            public readonly EventingList<TagInfo>.EventInfo EventInfo;
        }
        #endregion

        #region TagList class
        /// <summary>
        /// Its string helpers find tags by exact, case-sensitive comparison of TagName, scanning
        /// from the front, so the first match wins when a name occurs more than once.
        /// </summary>
        public class TagList : EventingList<TagInfo>
        {
            internal TagList(TaggedItemManager manager)
            {
                _manager = manager;
            }

            public void Add(string tagName)
            {
                // Wraps the name in a new TagInfo without checking Contains first.
                Add(new TagInfo(tagName));
            }

            public void Remove(string tagName)
            {
                // Removes only the first tag with this name, and does nothing when the name is
                // absent.
                int idx = this.IndexOf(tagName);
                if (idx != -1)
                    RemoveAt(idx);
            }

            public bool Contains(string tagName)
            {
                return IndexOf(tagName) != -1;
            }

            /// <summary>
            /// Linear search that returns -1 when no TagInfo has this name; Contains and Remove
            /// both rely on that value.
            /// </summary>
            public int IndexOf(string tagName)
            {
                for (int x = 0; x < Count; ++x)
                {
                    if (this[x].TagName == tagName)
                        return x;
                }

                return -1;
            }

            TaggedItemManager _manager;
        }
        #endregion

        #region class vars and constructor
        /// <summary>
        /// Version number under which the current reader and writer pair is registered; version 1
        /// keeps only a reader.
        /// </summary>
        private const int _version = 2;
        /// <summary>
        /// Children keyed by TaggedItem.Id. Find, TagItem and the deserializers all depend on one
        /// entry per Id, and Dictionary.Add throws ArgumentException on a repeated Id.
        /// </summary>
        Dictionary<Guid, TaggedItem> _children;
        /// <summary>
        /// Default tags of this manager, separate from the tags that each child carries.
        /// </summary>
        TagList _tags;

        public TaggedItemManager()
        {
            _children = new Dictionary<Guid, TaggedItem>();
            _tags = new TagList(this);
            _tags.DataChanged += new EventHandler<EventingList<TagInfo>.EventInfo>(_tags_DataChanged);
            _tags.PreDataChanged += new EventHandler<EventingList<TagInfo>.EventInfo>(_tags_PreDataChanged);
            
            this.Title = "Tagged Articles";

            // TagInfo.Changed is static, so this handler runs for changes to any TagInfo, and
            // TagInfo_Changed narrows that down to tags held in this manager's list.
            TagInfo.Changed += new TagInfo.TagInfoChangedHandler(TagInfo_Changed);
        } 
        #endregion

        #region handling tag info changes
        void TagInfo_Changed(object sender, TagInfo.TagInfoEventArgs eventArgs)
        {
            // Calls the list's Contains with the TagInfo object rather than the name overload, so
            // the match follows TagInfo's equality rather than TagName.
            if (this.Tags.Contains(eventArgs.TagInfo))
            {
                // force the main feed list to update
                OnFeedDirtied(false, this);
            }
        }
        #endregion

        #region Children
        /// <summary>
        /// Live view over the dictionary values; code that changes the children while enumerating
        /// must take a copy first, as Clear does.
        /// </summary>
        public ICollection<TaggedItem> Children
        {
            get
            {
                return _children.Values;
            }
        }
        #endregion

        #region Clear
        public void Clear()
        {
            // The children are copied out before removal, because removing dictionary entries
            // while enumerating Values throws InvalidOperationException.
            List<TaggedItem> removedChildren = new List<TaggedItem>();
            foreach (TaggedItem itm in this.Children)
            {
                removedChildren.Add(itm);
            }
            // A single OnFeedDeleted call carries every removed child. An already empty manager
            // raises nothing, and the default tags are left unchanged.
            if (removedChildren.Count > 0)
            {
                foreach (TaggedItem itm in removedChildren)
                {
                    _children.Remove(itm.Id);
                }
                OnFeedDeleted(removedChildren.ToArray());
            }
        }
        #endregion

        #region Clear tags for all children
        public void ClearTagFromChildren(string tag)
        {
            // Passing false leaves the manager's own tag list alone; the tag is only stripped from
            // children, and those left without tags are deleted.
            RemoveTag(tag, false);
        } 
        #endregion

        #region AddTaggedItem
        /// <summary>
        /// Attaches an existing child without raising any notification, unlike TagItem; a duplicate
        /// Id throws ArgumentException from Dictionary.Add.
        /// </summary>
        public void AddTaggedItem(TaggedItem item)
        {
            item.Parent = this;
            _children.Add(item.Id, item);
        }
        #endregion

        #region RemovedTaggedItem
        public void RemovedTaggedItem(TaggedItem item)
        {
            // Silent removal: no notification is raised, and an Id that is not present is ignored.
            _children.Remove(item.Id);
        } 
        #endregion

        #region TagItem
        /// <summary>
        /// Returns the child for item.Id. A new child is created with the given tags and raises
        /// OnFeedInserted; an existing one gets the tags merged and raises OnFeedDirtied only when
        /// that adds something.
        /// </summary>
        public TaggedItem TagItem(NewsFeedItemNode item, params string[] tags)
        {
            TaggedItem tagItem = Find(item.Id);
            if (tagItem == null)
            {
                tagItem = new TaggedItem(item);
                // On the new-item path the tags are added as passed, without the de-duplication
                // the merge path gets from the Set.
                tagItem.Tags.AddRange(tags);
                tagItem.Parent = this;
                _children.Add(tagItem.Id, tagItem);

                OnFeedInserted(tagItem);
            }
            else
            {
                // collate existing tags
                var existingTags = new Set<string>(tags);
                // The set ends up holding only the requested tags the item lacks. For example,
                // existing {a, b} and requested {b, c, c} leave {c}, so only c is appended and the
                // item is marked dirty.
                foreach (string s in tagItem.Tags)
                {
                    existingTags.Remove(s);
                }

                foreach (string s in existingTags)
                {
                    tagItem.Tags.Add(s);
                }

                // When every requested tag was already present, nothing changes and no
                // notification is raised.
                if (existingTags.Count > 0)
                {
                    OnFeedDirtied(true, tagItem);
                }
            }

            return tagItem;
        } 
        #endregion

        #region Find
        /// <summary>
        /// Returns null when no child has this Id, because TryGetValue sets the out value to
        /// default on a miss.
        /// </summary>
        public TaggedItem Find(Guid id)
        {
            TaggedItem result;

            _children.TryGetValue(id, out result);

            return result;
        } 
        #endregion

        #region Tags
        public TagList Tags
        {
            get
            {
                return _tags;
            }
        } 
        #endregion

        #region Visitor support
        public override bool Visit(FeedNodeVisitor visitor)
        {
            // PostVisit runs whatever Visit returned; the result only goes back to the caller.
            bool result = visitor.Visit(this);
            visitor.PostVisit(this);
            return result;
        }
        #endregion

        #region AllowSharingInUnsharedParent
        protected override bool AllowSharingInUnsharedParent
        {
            // normally shares can't be put in a FeedGroup, but in this case they should be allowed
            get
            {
                return true;
            }
        } 
        #endregion

        #region RemoveChildFromList
        /// <summary>
        /// Unlike RemovedTaggedItem, this raises OnFeedDeleted, and it does so whether or not the
        /// Id was present.
        /// </summary>
        internal void RemoveChildFromList(TaggedItem item)
        {
            _children.Remove(item.Id);
            OnFeedDeleted(item);
        } 
        #endregion

        #region RemoveTag core implementation
        /// <summary>
        /// Strips one tag from all children, and optionally from the default tag list. It then
        /// raises one batched delete notification followed by one batched dirty notification.
        /// </summary>
        private void RemoveTag(string tag, bool removeFromDefaults)
        {
            List<TaggedItem> removedChildren = new List<TaggedItem>();
            List<FeedNode> updatedNodes = new List<FeedNode>();

            // With removeFromDefaults set, the manager itself joins the dirty list only when the
            // tag was actually found in its list.
            if (removeFromDefaults)
            {
                int idx = Tags.IndexOf(tag);
                if (idx != -1)
                {
                    _tags.RemoveAt(idx);
                    if (removeFromDefaults)
                    {
                        updatedNodes.Add(this);
                    }
                }
            }

            // Works on a snapshot of the children; each child that actually loses the tag is
            // marked dirty.
            ICollection<TaggedItem> itms = new List<TaggedItem>(this.Children);
            foreach (TaggedItem itm in itms)
            {
                if (itm.Tags.Remove(tag))
                {
                    updatedNodes.Add(itm);
                }

                // Any child whose tag list is empty after this step is deleted, including one that
                // had no tags to begin with. For example, a child tagged {a} becomes empty when a
                // is removed and is deleted.
                if (itm.Tags.Count == 0)
                {
                    removedChildren.Add(itm);
                    // A deleted child is taken out of the dirty list, so it is reported only
                    // through OnFeedDeleted.
                    updatedNodes.Remove(itm);
                }
            }

            // Deletions are reported before the dirty notification, and each notification is
            // skipped when its list is empty.
            if (removedChildren.Count > 0)
            {
                foreach (TaggedItem itm in removedChildren)
                {
                    _children.Remove(itm.Id);
                }
                OnFeedDeleted(removedChildren.ToArray());
            }

            if (updatedNodes.Count > 0)
            {
                OnFeedDirtied(true, updatedNodes.ToArray());
            }
        }
        #endregion

        #region ReadVersion1
        /// <summary>
        /// Reader for the version 1 layout, in which the default tags are stored as plain strings
        /// and each one is wrapped into a new TagInfo on load.
        /// </summary>
        private static object ReadVersion1(StreamingReader reader, object o)
        {
            // A non-null o is an existing manager that is filled in place instead of creating a
            // new one.
            TaggedItemManager result = o == null ? result = new TaggedItemManager() : (TaggedItemManager)o;

            // serialized element
            reader.ReadIntoObjectContents<SharableNode>(result);

            // After the base node contents comes a child count with that many TaggedItems, then a
            // tag count with that many strings.
            int nChildren = reader.ReadInt();
            for (int x = 0; x < nChildren; ++x)
            {
                TaggedItem item = reader.Read<TaggedItem>();

                // not serialized, restored here
                item.Parent = result;
                // Parent is restored before the child is stored. A repeated Id in the stream
                // throws ArgumentException, which stops the load.
                result._children.Add(item.Id, item);
            }

            // tag info
            nChildren = reader.ReadInt();
            for (int x = 0; x < nChildren; ++x)
            {
                // The string goes through TagList.Add(string), which builds the TagInfo.
                result.Tags.Add(reader.Read<string>());
            }
            return result;
        }
        #endregion

        #region RegisterTypeHandler
        private static void RegisterTypeHandler()
        {
            // Version 1 gets a reader only; with a null writer, data is always written in the
            // version 2 layout.
            TypeHandlers.RegisterTypeHandler<TaggedItemManager>(1, ReadVersion1, null);

            TypeHandlers.RegisterTypeHandler<TaggedItemManager>(_version,
                (StreamingReader reader, object o) =>
                {
                    // instantiate the object if this is the first init,
                    // otherwise reuse it
                    TaggedItemManager result = o == null ? result = new TaggedItemManager() : (TaggedItemManager)o;

                    // serialized element
                    reader.ReadIntoObjectContents<SharableNode>(result);

                    // Same layout as version 1, except that the tag entries are TagInfo objects,
                    // matching what the writer below emits.
                    int nChildren = reader.ReadInt();
                    for (int x = 0; x < nChildren; ++x)
                    {
                        TaggedItem item = reader.Read<TaggedItem>();

                        // not serialized, restored here
                        item.Parent = result;
                        result._children.Add(item.Id, item);
                    }

                    nChildren = reader.ReadInt();
                    for (int x = 0; x < nChildren; ++x)
                    {
                        result.Tags.Add(reader.Read<TagInfo>());
                    }

                    return result;
                },
                delegate(StreamingWriter writer, object o)
                {
                    // Writes in exactly the order the version 2 reader expects: base node
                    // contents, child count and children, then tag count and TagInfos.
                    TaggedItemManager node = (TaggedItemManager)o;

                    // serialized elements
                    writer.WriteObjectContents<SharableNode>(node);

                    // unserialized, but retrieved on deserialization from their parents
                    writer.Write(node.Children.Count);
                    foreach (TaggedItem child in node.Children)
                    {
                        writer.Write(child);
                    }
                    writer.Write(node.Tags.Count);
                    foreach (TagInfo ti in node.Tags)
                    {
                        writer.Write(ti);
                    }
                }
            );
        } 
        #endregion
    } 
    #endregion
}
