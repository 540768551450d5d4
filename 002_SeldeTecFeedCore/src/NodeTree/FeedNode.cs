/*
 * Base class for nodes of the feed tree. It holds the title, id, last-update time, refresh
 * interval and sync version, links each node to its parent, and raises change events. Each setter
 * compares with the stored value and, only on a real change, calls OnFeedDirtied or
 * OnLastUpdateChanged. These walk from the node up through Parent so every ancestor's handlers
 * fire, and FeedNodeChangedAll then fires once. A node records the managed thread that built it: a
 * parent must share that thread, and events can only be raised on it. Nested args classes carry
 * each change, and visitors dispatch on their concrete type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.NodeTree
{
	[AutoRegisterTypeHandler]
	public abstract class FeedNode
	{
		#region constructor
		protected FeedNode()
		{
			// Captures the creating thread. Parent and FireFeedChanged compare against it, so a
			// node can only join a tree, and raise change events, on the thread that built it.
			_threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		private const int _version = 2;

		#endregion

		#region members

		/// <summary>
		/// -1 until a sync version is assigned or read; ReadVersion1 copies the root's value when
		/// the node is already attached.
		/// </summary>
		private int _syncVersion = -1;

		private DateTime? _lastUpdate = null;
		/// <summary>
		/// Default refresh interval of four hours.
		/// </summary>
		private TimeSpan _updateInterval = new TimeSpan(4, 0, 0);

		public string DisabledReason;
		#endregion

		#region public properties
		public string Title
		{
			get { return _title; }
			set
			{
				// Only a real change raises the event, with needSync true, so assigning the same
				// title is silent.
				if (_title != value)
				{
					_title = value;
					this.OnFeedDirtied(true, new FeedNode[] { this });
				}
			}
		}

		public virtual FeedNode Parent
		{
			get { return _parent; }
			protected internal set
			{
				// Walks up from the proposed parent; meeting this node means the link would close
				// a loop, e.g. setting A.Parent = B while B.Parent is A reaches A and throws.
				if (value != null)
				{
					FeedNode v = value;
					while (v != null)
					{
						if (object.ReferenceEquals(this, v))
							throw new ArgumentException("Can't have cyclic parents");
						v = v.Parent;
					}

					// Both nodes must come from the same thread, which keeps event bubbling on the
					// one thread FireFeedChanged accepts.
					if (value._threadId != this._threadId)
						throw new ArgumentException("Thread Ids don't match.");
				}
				// Null is accepted without checks and detaches the node; no change event is raised
				// here.
				_parent = value;
			}
		}

		public FeedNode NextSharableSiblingNode
		{
			get
			{
				// Assumes the parent, when present, is a FolderNode; the cast fails otherwise.
				FolderNode parentFolder = (FolderNode) Parent;
				if (parentFolder != null)
				{
					// Scans the siblings after this one and returns the first shared SharableNode,
					// e.g. children [A, B unshared, C shared] seen from A yields C; if this is not
					// among the children, IndexOf gives -1 and the scan starts at index 0.
					for (int idx = parentFolder.Children.IndexOf(this) + 1; idx < parentFolder.Children.Count; idx++)
					{
						SharableNode sibling = parentFolder.Children[idx] as SharableNode;
						if (sibling != null && sibling.Shared)
							return sibling;
					}
				}

				return null;
			}
		}

		public FeedNode NextSiblingNode
		{
			get
			{
				FolderNode parentFolder = (FolderNode)Parent;
				if (parentFolder != null)
				{
					// For the last child the index equals Count, e.g. 3 children with this at
					// index 2 gives 3, so null is returned.
					int index = parentFolder.Children.IndexOf(this) + 1;
					if (index < parentFolder.Children.Count)
						return parentFolder.Children[index];
				}
				
				return null;
			}
		}

		public DateTime? LastUpdate
		{
			get
			{
				return _lastUpdate;
			}
			set
			{
				// Nullable comparison, so going between null and a value counts as a change; this
				// raises LastUpdateChanged, not FeedNodeChanged.
				if (_lastUpdate != value)
				{
					_lastUpdate = value;
					this.OnLastUpdateChanged(new FeedNode[] { this } );
				}
			}
		}
		
		public virtual void Refresh()
		{
			// Clears LastUpdate, which raises LastUpdateChanged when a value was stored.
			this.LastUpdate = null;
		}

		public virtual void RemoveChild(FeedNode child)
		{
			// The base type has no children to remove, so it throws unless a subclass overrides
			// it.
			throw new NotSupportedException();
		}

		public virtual TimeSpan UpdateInterval
		{
			get
			{
				return _updateInterval;
			}
			set
			{
				if (_updateInterval != value)
				{
					_updateInterval = value;
					// Interval and SyncVersion changes are reported with needSync false, unlike
					// Title and Id.
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public virtual Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				if (_id != value)
				{
					_id = value;
					this.OnFeedDirtied(true, new FeedNode[] { this });
				}
			}
		}

		public virtual int SyncVersion
		{
			get { return _syncVersion; }
			set
			{
				if (_syncVersion != value)
				{
					_syncVersion = value;
					OnFeedDirtied(false, new FeedNode[] {this});
				}
			}
		}

		/// <summary>
		/// Checks back up the feed tree until we have a root node or a null... returns null if none stored.
		/// </summary>
		public RootNode RootNode
		{
			get
			{
				// Climbs to the topmost ancestor; if that node is not a RootNode, including a
				// detached node that is its own top, the result is null.
				FeedNode node = this;
				while (node.Parent != null)
					node = node.Parent;

				return node as RootNode;
			}
		}

		#endregion

		#region visitor
		public virtual bool Visit(FeedNodeVisitor visitor)
		{
			// Visits this node, then calls PostVisit; the return value comes from Visit alone.
			bool response = visitor.Visit(this);
			visitor.PostVisit(this);
			return response;
		}
		#endregion



		#region overrides
		public override int GetHashCode()
		{
			// Equals also compares _id, so equal nodes get the same hash from the Id.
			return this.Id.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			FeedNode node = obj as FeedNode;
			// Compares title, id, last update, parent and update interval; the parent check calls
			// Equals on the parents, so the comparison repeats up both chains.
			return 
				node != null &&
				object.Equals(node._title, this._title) &&
				object.Equals(node._id, this._id) &&
				object.Equals(node._lastUpdate, this._lastUpdate) &&
				object.Equals(node.Parent, this.Parent) &&
				object.Equals(node._updateInterval, this._updateInterval);
		}

		public override string ToString()
		{
			// Falls back to the default type text when there is no title, otherwise gives e.g.
			// NewsFeedItemNode 'Headline'.
			if (String.IsNullOrEmpty(this.Title))
				return base.ToString();

			return String.Format("{0} '{1}'", this.GetType().Name, this.Title);
		}
		#endregion

		#region FeedItemChanged events
		public event FeedNodeChangedEventHandler FeedNodeChanged;
		/// <summary>
		/// Static event raised once per change, after every ancestor's instance handlers, with the
		/// originating node as sender.
		/// </summary>
		static public event FeedNodeChangedEventHandler FeedNodeChangedAll;

		/// <summary>
		/// Don't call this directly.  call OnFeedDirtied, OnFeedDeleted, OnFeedInserted
		/// </summary>
		/// <param name="e"></param>
		private void FireFeedChanged(FeedNodeChangedEventArgs e)
		{
			// Rejects calls from any thread other than the one that created this node.
			if (_threadId != Thread.CurrentThread.ManagedThreadId)
				throw new InvalidOperationException();

			FeedNode feedNodeThatSent = this;
			// Bubbles the same args object from this node up to the top; each node's handlers get
			// that node as sender, so a handler on an ancestor hears changes from all its
			// descendants.
			while (feedNodeThatSent != null)
			{
				if (feedNodeThatSent.FeedNodeChanged != null)
					feedNodeThatSent.FeedNodeChanged(feedNodeThatSent, e);
				feedNodeThatSent = feedNodeThatSent.Parent;
			}

			if (FeedNodeChangedAll != null)
				FeedNodeChangedAll(this, e);
		}

		public virtual void OnFeedDeleted(params FeedNode[] feedNodes)
		{
			// The params overloads pass no indexes, so Indexes is null on the resulting args.
			FireFeedChanged(new FeedDeletedEventArgs(feedNodes, null));
		}

		public virtual void OnFeedInserted(params FeedNode[] feedNodes)
		{
			FireFeedChanged(new FeedInsertedEventArgs(feedNodes, null));
		}

		public virtual void OnFeedDeleted(FeedNode[] feedNodes, int[] indexes)
		{
			FireFeedChanged(new FeedDeletedEventArgs(feedNodes, indexes));
		}

		public virtual void OnFeedInserted(FeedNode[] feedNodes, int[] indexes)
		{
			FireFeedChanged(new FeedInsertedEventArgs(feedNodes, indexes));
		}

		/// <summary>
		/// needSync is carried on the args as NeedSync, with the changed nodes as FeedNodes.
		/// </summary>
		public virtual void OnFeedDirtied(bool needSync, params FeedNode[] feedNodes)
		{
			FireFeedChanged(new FeedDirtiedEventArgs(needSync, feedNodes));
		}

		public virtual void OnFeedDirtied(bool needSync, object extraInformation, params FeedNode[] feedNodes)
		{
			FireFeedChanged(new FeedDirtiedEventArgs(needSync, extraInformation, feedNodes));
		}

		public virtual void OnFeedShareStateChanged(params SharableNode[] feedNodes)
		{
			FireFeedChanged(new SharableStateChangedEventArgs(feedNodes));
		}

		public virtual void OnFeedMoved(FolderNode destination, FeedNode insertAfter, FeedNode feedNodeToMove,
				FolderNode oldParent, FeedNode oldPriorSibling)
		{
			FireFeedChanged(new FeedMovedEventArgs(destination, insertAfter, feedNodeToMove, oldParent, oldPriorSibling));
		}

		#region get event data

		public enum EventType
		{
			Dirtied,
			Deleted,
			Inserted,
			Moved,
		}

		/// <summary>
		/// Common base for change args: each subclass fixes its EventType and supplies FeedNodes,
		/// and Visit hands the args to the matching EventArgsVisitor overload.
		/// </summary>
		public abstract class FeedNodeChangedEventArgs : EventArgs
		{
			public readonly bool NeedSync;
			public readonly EventType EventType;
			public readonly object ExtraInformation;

			internal FeedNodeChangedEventArgs(bool needSync, EventType eventType, object extraInformation)
			{
				EventType = eventType;
				this.NeedSync = needSync;
				this.ExtraInformation = extraInformation;
			}

			internal FeedNodeChangedEventArgs(bool needSync, EventType eventType) : this(needSync, eventType, null) {}
			/// <summary>
			/// The type-only constructor defaults NeedSync to true, which is what insert, delete,
			/// move and share-state args get.
			/// </summary>
			internal FeedNodeChangedEventArgs(EventType eventType) : this(true, eventType) {}
			public abstract void Visit(EventArgsVisitor visitor);
			public abstract FeedNode[] FeedNodes { get; }
		}

		public abstract class StandardFeedEventArgs : FeedNodeChangedEventArgs
		{
			private FeedNode[] _feedNodes;
			internal StandardFeedEventArgs(EventType eventType, FeedNode[] feedNodes)
				: base(eventType) { _feedNodes = feedNodes; }
			internal StandardFeedEventArgs(bool syncNeeded, EventType eventType, FeedNode[] feedNodes)
				: base(syncNeeded, eventType) { _feedNodes = feedNodes; }
			internal StandardFeedEventArgs(bool syncNeeded, EventType eventType, object extraInfo, FeedNode[] feedNodes)
				: base(syncNeeded, eventType, extraInfo) { _feedNodes = feedNodes; }

			public override FeedNode[] FeedNodes
			{
				get
				{
					return _feedNodes;
				}
			}
		}

		public class FeedDirtiedEventArgs : StandardFeedEventArgs
		{
			public FeedDirtiedEventArgs(params FeedNode[] feedNodes) : base(EventType.Dirtied, feedNodes) {}
			public FeedDirtiedEventArgs(bool syncNeeded, params FeedNode[] feedNodes) :
				base(syncNeeded, EventType.Dirtied, feedNodes) {}
			public FeedDirtiedEventArgs(bool syncNeeded, object extraInformation, params FeedNode[] feedNodes) :
				base(syncNeeded, EventType.Dirtied, extraInformation, feedNodes) { }
			public override void Visit(EventArgsVisitor visitor)
			{
				visitor.Visit(this);
			}
		}

		public class SharableStateChangedEventArgs : StandardFeedEventArgs
		{
			/// <summary>
			/// Reported with EventType.Dirtied rather than a type of its own; listeners tell it
			/// apart by class or through the visitor.
			/// </summary>
			public SharableStateChangedEventArgs(params SharableNode[] feedNodes) :
				 base(EventType.Dirtied, feedNodes) { }

			public new SharableNode[] FeedNodes
			{
				get
				{
					// The cast holds because the stored array is the SharableNode[] passed to the
					// constructor, which array covariance let the base keep as FeedNode[].
					return (SharableNode[])base.FeedNodes;
				}
			}

			public override void Visit(EventArgsVisitor visitor)
			{
				visitor.Visit(this);
			}
		}

		public class FeedInsertedEventArgs : StandardFeedEventArgs
		{
			/// <summary>
			/// Positions for the inserted nodes when given, or null from the params overloads.
			/// </summary>
			public readonly int[] Indexes;

			public FeedInsertedEventArgs(FeedNode[] feedNodes, int[] indexes) :
				base(EventType.Inserted, feedNodes) { this.Indexes = indexes;}
			public override void Visit(EventArgsVisitor visitor)
			{
				visitor.Visit(this);
			}
		}
		
		public class FeedDeletedEventArgs : StandardFeedEventArgs
		{
			public readonly int[] Indexes;

			public FeedDeletedEventArgs(FeedNode[] feedNodes, int[] indexes) :
				base(EventType.Deleted, feedNodes) { this.Indexes = indexes;} 
			public override void Visit(EventArgsVisitor visitor)
			{
				visitor.Visit(this);
			}
		}

		public class FeedMovedEventArgs : FeedNodeChangedEventArgs
		{
			public readonly FolderNode DestinationFolder;
			public readonly FeedNode InsertAfter;
			public readonly FeedNode FeedToMove;
			public readonly FolderNode OldParent;
			public readonly FeedNode OldPriorSibling;

			public FeedMovedEventArgs(FolderNode destinationFolder, FeedNode insertAfter, FeedNode feedToMove, FolderNode oldParent, FeedNode oldPriorSibling) :
				base(EventType.Moved)
			{
				this.DestinationFolder = destinationFolder;
				this.InsertAfter = insertAfter;
				this.FeedToMove = feedToMove;
				this.OldPriorSibling = oldPriorSibling;
				this.OldParent = oldParent;
			}
			public override void Visit(EventArgsVisitor visitor)
			{
				visitor.Visit(this);
			}

			/// <summary>
			/// Only the destination folder is exposed as the affected node; the moved node and old
			/// location stay in the fields above.
			/// </summary>
			public override FeedNode[] FeedNodes
			{
				get { return new FeedNode[] { this.DestinationFolder }; }
			}
		}

		public delegate void FeedNodeChangedEventHandler(object sender, FeedNodeChangedEventArgs e);

		/// <summary>
		/// Default visitor ignores all five kinds, and subclasses override only the overloads they
		/// need. Each args class's Visit passes itself with its own static type, so the call
		/// resolves to the matching overload.
		/// </summary>
		public class EventArgsVisitor
		{
			public virtual void Visit(SharableStateChangedEventArgs e){}
			public virtual void Visit(FeedInsertedEventArgs e) {}
			public virtual void Visit(FeedDeletedEventArgs e) { }
			public virtual void Visit(FeedDirtiedEventArgs e) { }
			public virtual void Visit(FeedMovedEventArgs e) { }
		}

		/// <summary>
		/// Useful for anonymous functions on event args
		/// </summary>
		public class EventArgsDelegateVisitor : EventArgsVisitor
		{
			public delegate void VisitSharableStateChangedHandler(SharableStateChangedEventArgs e);
			public VisitSharableStateChangedHandler VisitSharableStateChanged;
			public delegate void VisitInsertedHandler(FeedInsertedEventArgs e);
			public VisitInsertedHandler VisitInserted;
			public delegate void VisitDeletedHandler(FeedDeletedEventArgs e);
			public VisitDeletedHandler VisitDeleted;
			public delegate void VisitMovedHandler(FeedMovedEventArgs e);
			public VisitMovedHandler VisitMoved;
			public delegate void VisitDirtiedHandler(FeedDirtiedEventArgs e);
			public VisitDirtiedHandler VisitDirtied;

			public override void Visit(SharableStateChangedEventArgs e)
			{
				// A handler left null makes that kind a no-op.
				if (VisitSharableStateChanged != null)
					VisitSharableStateChanged(e);
			}

			public override void Visit(FeedInsertedEventArgs e)
			{
				if (VisitInserted != null)
					VisitInserted(e);
			}

			public override void Visit(FeedDeletedEventArgs e)
			{
				if (VisitDeleted != null)
					VisitDeleted(e);
			}

			public override void Visit(FeedDirtiedEventArgs e)
			{
				if (VisitDirtied != null)
					VisitDirtied(e);
			}

			public override void Visit(FeedMovedEventArgs e)
			{
				if (VisitMoved != null)
					VisitMoved(e);
			}
		}

		#endregion
		#endregion

		#region LastUpdateChanged event
		public delegate void LastUpdateChangedEventHandler(object sender, LastUpdateChangedEvent e);
		public event LastUpdateChangedEventHandler LastUpdateChanged;

		/// <summary>
		/// Like FireFeedChanged, it walks up through the parents. The sender stays the originating
		/// node, and each listening node gets a fresh args object. No thread check is made and no
		/// static event fires.
		/// </summary>
		public virtual void OnLastUpdateChanged(params FeedNode[] feedNodes)
		{
			FeedNode root = this;
			while (root != null)
			{
				if (root.LastUpdateChanged != null)
					root.LastUpdateChanged(this, new LastUpdateChangedEvent(feedNodes));
				root = root.Parent;
			}
		}

		public class LastUpdateChangedEvent : EventArgs
		{
			public readonly FeedNode[] FeedNodes;

			internal LastUpdateChangedEvent(params FeedNode[] feedNodes)
			{
				this.FeedNodes = feedNodes;
			}
		}
		#endregion
		#region SerializationHelperCallbacks
		
		/// <summary>
		/// Empty hook that subclasses may override for a collection of children about to be added.
		/// </summary>
		internal virtual void OnChildrenBeingAdded<T>(IEnumerable<T> collection) 
			where T : FeedNode
		{}

		#endregion

		#region Version Handlers
		private FeedNode _parent;
		private string _title;
		private Guid _id;
		private int _threadId;

		/// <summary>
		/// Fills the fields straight from the stream, bypassing the setters so loading raises no
		/// change events; these four reads follow the order the version 2 writer uses.
		/// </summary>
		private static object ReadVersion1(StreamingReader reader, object o)
		{
			FeedNode node = (FeedNode)o;

			node._title = reader.Read<string>();
			node._id = reader.Read<Guid>();
			node._lastUpdate = reader.Read<DateTime?>();
			node._updateInterval = reader.ReadTimeSpan();

			// Version 1 data has no sync version, so the root's value is used when the node is
			// already attached to a tree; otherwise it stays -1.
			if (node.RootNode != null)
				node._syncVersion = node.RootNode.SyncVersion;
			return node;
		}

		private static void RegisterTypeHandler()
		{
			// Version 1 has a reader only (null writer); version 2 is the layout that gets
			// written.
			TypeHandlers.RegisterTypeHandler<FeedNode>(
				1, new ReadTypeFromStreamHandler(ReadVersion1), null);
			TypeHandlers.RegisterTypeHandler<FeedNode>(
				2,
				delegate(StreamingReader reader, object o)
				{
					FeedNode node = (FeedNode)ReadVersion1(reader, o);
					// Version 2 appends the sync version, overwriting what ReadVersion1 took from
					// the root.
					node._syncVersion = reader.ReadInt();

					return null;
				},
				delegate(StreamingWriter writer, object o)
				{
					FeedNode node = (FeedNode)o;
					// Write order: title, id, last update, interval, sync version; the version 2
					// reader consumes them in the same order.
					writer.Write<string>(node._title);
					writer.Write<Guid>(node._id);
					writer.Write<DateTime?>(node._lastUpdate);
					writer.Write(node._updateInterval);
					writer.Write(node._syncVersion);
				}
				);

		}
		#endregion

	}
}
