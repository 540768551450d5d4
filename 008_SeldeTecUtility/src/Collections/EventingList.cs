using System;
using System.Collections;
using System.Collections.Generic;

namespace SeldeTec.Utility.Collections
{
    /// <summary>
    /// A list that reports each change: PreDataChanged before the list changes, DataChanged
    /// after, both with the kind of change and the items added or removed. A call that changes
    /// nothing raises nothing.
    /// </summary>
    public class EventingList<T> : IEnumerable<T>
    {
        /// <summary>
        /// The kind of change an EventInfo reports.
        /// </summary>
        public enum ChangeType
        {
            Added,
            Removed,
        }

        /// <summary>
        /// Event data: the kind of change and the items it concerns, in list order.
        /// </summary>
        public class EventInfo : EventArgs
        {
            public readonly ChangeType Change;
            public readonly T[] Items;

            public EventInfo(ChangeType change, T[] items)
            {
                this.Change = change;
                this.Items = items;
            }
        }

        private readonly List<T> _items = new List<T>();

        public event EventHandler<EventInfo> PreDataChanged;
        public event EventHandler<EventInfo> DataChanged;

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(T item)
        {
            AddRange(new T[] { item });
        }

        public void AddRange(IEnumerable<T> collection)
        {
            T[] added = new List<T>(collection).ToArray();
            if (added.Length > 0)
            {
                EventInfo info = new EventInfo(ChangeType.Added, added);
                OnPreDataChanged(info);
                _items.AddRange(added);
                OnDataChanged(info);
            }
        }

        /// <summary>
        /// Removes the first entry equal to item; returns false when there is none.
        /// </summary>
        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index == -1)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            EventInfo info = new EventInfo(ChangeType.Removed, new T[] { _items[index] });
            OnPreDataChanged(info);
            _items.RemoveAt(index);
            OnDataChanged(info);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnPreDataChanged(EventInfo info)
        {
            if (PreDataChanged != null)
            {
                PreDataChanged(this, info);
            }
        }

        private void OnDataChanged(EventInfo info)
        {
            if (DataChanged != null)
            {
                DataChanged(this, info);
            }
        }
    }
}
