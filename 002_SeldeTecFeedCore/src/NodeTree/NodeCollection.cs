/*
 * An ordered list of child nodes bound to the node that owns it. Each public change reports itself
 * to that owner as an insert, delete or dirty event through OnFeedChanged. That method sets Parent
 * to the owner for inserted nodes and clears it for deleted ones, and requires a non-empty Id on
 * each inserted node. InternalList exposes the raw list, so a caller can rearrange children
 * without any of these events.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace SeldeTec.FeedCore.NodeTree
{
    public sealed class NodeCollection<T> : IList<T> where T : FeedNode
    {
        private readonly FeedNode _attachedObject;
        private List<T> _children = new List<T>();
        internal NodeCollection(FeedNode attachedObject)
        {
            _attachedObject = attachedObject;
        }
        public void AddRange(IEnumerable<T> collection)
        {
            // The count before appending marks where the new nodes start, so only the appended
            // slice is reported. Example: with 3 children and 2 added, GetRange(3, 2) holds the
            // two new nodes.
            int oldCount = _children.Count;
            _children.AddRange(collection);
            _attachedObject.OnChildrenBeingAdded(collection);
            OnFeedChanged(FeedNode.EventType.Inserted, _children.GetRange(oldCount, _children.Count - oldCount).ToArray());
        }
        public T[] ToArray()
        {
            return _children.ToArray();
        }
        #region IList<T> Members

        public int IndexOf(T item)
        {
            return _children.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _children.Insert(index, item);
            // Insert also marks the owner dirty, which Add does not.
            OnFeedChanged(FeedNode.EventType.Inserted, item);
            OnFeedChanged(FeedNode.EventType.Dirtied, _attachedObject);
        }

        public void RemoveAt(int index)
        {
            // The event fires while the node is still in the list, so handlers see it at the
            // reported index.
            OnFeedChanged(FeedNode.EventType.Deleted,
                              new FeedNode[] { _children[index] }, new int[] { index });
            _children.RemoveAt(index);
        }
        public T this[int index]
        {
            get
            {
                return _children[index];
            }
            set
            {
                // Assigning the same node is a no-op. Otherwise the old node is reported deleted
                // and loses its Parent before the new one is reported inserted.
                if ((object)_children[index] != value)
                {
                    OnFeedChanged(FeedNode.EventType.Deleted, _children[index]);
                    _children[index] = value;
                    OnFeedChanged(FeedNode.EventType.Inserted, value);
                }
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            _children.Add(item);
            _attachedObject.OnChildrenBeingAdded(new FeedNode[] { item });
            OnFeedChanged(FeedNode.EventType.Inserted, item);
        }
        public void Add(T item, Guid sibling)
        {
            // An empty sibling Id, or one that matches no child, falls back to a plain append.
            if (sibling != Guid.Empty)
            {
                int position = 0;
                // The loop stops at the first child whose Id equals sibling, and the item goes in
                // front of it. Example: with [X,Y,Z] and Y's Id, position is 1 and the list
                // becomes [X,item,Y,Z]. This path skips OnChildrenBeingAdded.
                foreach (FeedNode node in _children)
                {
                    if (node.Id == sibling)
                        break;
                    position++;
                }
                if (position < _children.Count)
                {
                    _children.Insert(position, item);
                    OnFeedChanged(FeedNode.EventType.Inserted, item);
                    return;
                }
            }
            Add(item);
        }
        public void Clear()
        {
            // The snapshot lets the event list every removed node with indexes 0 to n-1. Unlike
            // RemoveAt, the event fires after the list is already empty. An empty collection still
            // raises Deleted with empty arrays.
            T[] items = _children.ToArray();
            int[] indexes = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                indexes[i] = i;
            }
            _children.Clear();
            OnFeedChanged(FeedNode.EventType.Deleted, items, indexes);
        }

        public bool Contains(T item)
        {
            return _children.Contains(item);
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            _children.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _children.Count; }
        }


        public bool IsReadOnly
        {
            get { return false; }
        }
        public bool Remove(T item)
        {
            // The index is taken before removal so the event can carry it. An absent item returns
            // false and raises no event.
            int index = _children.IndexOf(item);
            if (_children.Remove(item))
            {
                OnFeedChanged(FeedNode.EventType.Deleted, new FeedNode[] { item }, new int[] { index });
                return true;
            }
            return false;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_children).GetEnumerator();
        }

        #endregion

        internal List<T> InternalList
        {
            get { return _children; }
        }
        private void OnFeedChanged(FeedNode.EventType eventType, params FeedNode[] feedNodes)
        {
            OnFeedChanged(eventType, feedNodes, null);
        }
        private void OnFeedChanged(FeedNode.EventType eventType, FeedNode[] feedNodes, int[] indexes)
        {
            // Inserted nodes get the owner as Parent before any handler runs. An empty Id throws,
            // possibly after earlier nodes in the same batch were already reparented.
            if (eventType == FeedNode.EventType.Inserted)
            {
                foreach (FeedNode node in feedNodes)
                {
                    if (node.Id == Guid.Empty)
                    {
                        throw new ArgumentException("Node Id cannot be empty when being added to a a node folder");
                    }
                    node.Parent = _attachedObject;
                }
            }
            // Parents are recorded before the handlers run. After a delete, only nodes whose
            // Parent the handlers left unchanged have it cleared, so a node a handler moved
            // elsewhere keeps its new parent.
            FeedNode[] parents = new FeedNode[feedNodes.Length];
            for (int i = 0; i < feedNodes.Length; i++)
            {
                parents[i] = feedNodes[i].Parent;
            }
            switch (eventType)
            {
                case FeedNode.EventType.Deleted:
                    _attachedObject.OnFeedDeleted(feedNodes, indexes);
                    break;
                case FeedNode.EventType.Inserted:
                    _attachedObject.OnFeedInserted(feedNodes, indexes);
                    break;
                case FeedNode.EventType.Dirtied:
                    _attachedObject.OnFeedDirtied(true, feedNodes);
                    break;
                default:
                    throw new NotSupportedException();
            }
            if (eventType == FeedNode.EventType.Deleted)
            {
                for (int n = 0; n < feedNodes.Length; n++)
                {
                    if ((object)feedNodes[n].Parent == (object)parents[n])
                        feedNodes[n].Parent = null;
                }
            }
        }
    }
}
