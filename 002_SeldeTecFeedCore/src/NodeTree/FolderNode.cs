/*
 * A folder in the feed node tree that owns an ordered list of child nodes, streams itself together
 * with those children, and passes update-interval changes and refreshes down to every child. A
 * move between folders splices the raw child lists directly and then raises one OnFeedMoved
 * notification, so the collection's per-child insert and delete events are not fired for a move.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SeldeTec.Utility;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.NodeTree
{
    [AutoRegisterTypeHandler()]
    public class FolderNode : SharableNode
    {
        #region StreamerTypeHandlers
        const int _version = 1;
        /// <summary>
        /// Fields are read in exactly the order the write handler emits them: base contents, the
        /// shared flag, the child count, then each child. Reusing a passed-in object lets a derived
        /// type fill its folder part in place.
        /// </summary>
        private static ReadTypeFromStreamHandler _readHandler = delegate(StreamingReader reader, object o)
        {
            FolderNode item = o == null ? new FolderNode() : (FolderNode)o;
            reader.ReadIntoObjectContents<SharableNode>(item);
            item._shared = reader.ReadBool();
            int len2 = reader.ReadInt();
            for (int i = 0; i < len2; i++)
            {
                FeedNode childnode = reader.Read<FeedNode>();
                // Children.Add sets Parent again, reports the insertion to this folder, and throws
                // for a child whose Id is empty.
                childnode.Parent = item;
                item.Children.Add(childnode);
            }
            return item;
        };
        private static WriteTypeToStreamHandler _writeHandler = delegate(StreamingWriter writer, object o)
        {
            FolderNode folderNode = (FolderNode)o;
            writer.WriteObjectContents<SharableNode>(folderNode);
            writer.Write(folderNode._shared);
            writer.Write(folderNode.Children.Count);
            foreach (FeedNode child in folderNode.Children)
            {
                writer.Write<FeedNode>(child);
            }
        };
        private static void RegisterTypeHandler()
        {
            TypeHandlers.RegisterTypeHandler<FolderNode>(_version, _readHandler, _writeHandler);
        }
        #endregion

        private bool _shared;
        private NodeCollection<FeedNode> _children;

        public FolderNode()
        {
            _children = new NodeCollection<FeedNode>(this);
        }


        #region Visitor
        public override bool Visit(FeedNodeVisitor visitor)
        {
            bool next = visitor.Visit(this);
            visitor.PostVisit(this);
            return next;
        }
        #endregion

        public NodeCollection<FeedNode> Children
        {
            get { return _children; }
        }
        public void MoveIntoThisFolder(FeedNode feedNode)
        {
            this.MoveIntoThisFolder(feedNode, null);
        }
        public override TimeSpan UpdateInterval
        {
            get
            {
                return base.UpdateInterval;
            }
            set
            {
                // The new value is pushed to the children only when it differs, so setting the
                // same interval again leaves them alone. Child folders pass it on to their own
                // children through this same override.
                if (base.UpdateInterval != value)
                {
                    base.UpdateInterval = value;
                    foreach (FeedNode node in this.Children)
                    {
                        node.UpdateInterval = value;
                    }
                }
            }
        }
        public bool CanMoveIntoThisFolder(FeedNode feedNode, FeedNode insertAfter)
        {
            if (feedNode == null)
            {
                throw new ArgumentNullException("feedNode");
            }
            // Walks from this folder up through its ancestors. If the node being moved is this
            // folder or any ancestor, the move would place a node inside itself, so it is refused.
            // A null Parent ends the walk.
            FeedNode scan = this;
            while (scan != null)
            {
                if ((object)scan == feedNode)
                {
                    return false;
                }
                scan = scan.Parent;
            }
            if (insertAfter != null && Children.IndexOf(insertAfter) < 0)
            {
                return false;
            }
            return true;
        }
        public void MoveIntoThisFolder(FeedNode feedNode, FeedNode insertAfter)
        {
            if (feedNode == null)
            {
                throw new ArgumentNullException("feedNode");
            }
            if (!CanMoveIntoThisFolder(feedNode, insertAfter))
            {
                throw new ArgumentException("Cannot move.");
            }
            // A parent that is not a FolderNode makes this cast throw. A null parent marks a root
            // node, which cannot be moved.
            FolderNode oldParent = (FolderNode)feedNode.Parent;
            if (oldParent == null)
            {
                throw new ArgumentException("Cannot move root nodes");
            }
            int oldIndex = oldParent.Children.IndexOf(feedNode);
            // Removing through InternalList skips the collection's Deleted event and its clearing
            // of Parent. OnFeedMoved below reports the whole move instead.
            oldParent.Children.InternalList.Remove(feedNode);
            // The node now occupying oldIndex in the old parent was its next sibling; null when it
            // was last. It is taken before the insertion below can shift the old parent's list.
            FeedNode oldNextSibling = oldIndex >= oldParent.Children.Count ? null : oldParent.Children[oldIndex];
            if (insertAfter == null)
            {
                Children.InternalList.Insert(0, feedNode);
            }
            else if ((object)feedNode == insertAfter)
            {
                // A node can be its own anchor only when it is already a child here, because
                // CanMoveIntoThisFolder requires the anchor to be in this folder. It goes back to
                // the index it was just removed from.
                Children.InternalList.Insert(oldIndex, feedNode);
            }
            else
            {
                // The anchor's index is looked up after the removal. Example: with children
                // [A,B,C], moving A after C first gives [B,C]; C is then at index 1, so A goes in
                // at 2, giving [B,C,A] with B recorded as the old next sibling.
                int newInsertAfterIndex = Children.IndexOf(insertAfter);
                if (newInsertAfterIndex == -1)
                {
                    throw new ArgumentException("FeedNode to insert after does not exist in this folder");
                }
                Children.InternalList.Insert(newInsertAfterIndex + 1, feedNode);
            }
            feedNode.Parent = this;
            OnFeedMoved(this, insertAfter, feedNode, oldParent, oldNextSibling);
        }

        public override void Refresh()
        {
            this.LastUpdate = null;
            foreach (FeedNode node in Children)
            {
                node.Refresh();
            }
        }

        /// <summary>
        /// Goes through Children.Remove, so the deletion is reported and Parent is cleared. A node
        /// that is not a child is ignored.
        /// </summary>
        public override void RemoveChild(FeedNode child)
        {
            Children.Remove(child);
        }
    }
}
