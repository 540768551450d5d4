/*
 * Adds a shared flag to feed nodes and keeps it consistent down the tree. Setting Shared pushes
 * the value to the sharable nodes that a visitor walk from this node reaches. Every flag that
 * actually changed is reported in one share-state event. The Parent setter refuses a shared node
 * under an unshared parent unless a subclass allows it.
 */
using System.Collections.Generic;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.NodeTree
{
	[AutoRegisterTypeHandler]
	public abstract class SharableNode : FeedNode
	{
		protected SharableNode()
		{
		}

		private const int _version = 1;
		bool _shared = true;
		public virtual bool Shared
		{
			get
			{
				return _shared;
			}
			set
			{
				// Collects each node whose flag really flips, so one event covers them all.
				List<SharableNode> statesChanged = new List<SharableNode>();
				if (_shared != value)
				{
					statesChanged.Add(this);
					_shared = value;
				}

				// update all the shared items under me.
				FeedNodeVisitorDelegate visitor = new FeedNodeVisitorDelegate();
				// Each other reached node that differs takes the new value and has SyncVersion
				// reset to -1, which raises its own dirtied event when it was not already -1; this
				// node's SyncVersion is left alone.
				visitor.VisitSharableNode =
					delegate(SharableNode item)
					{
						// if this == item, we've already gotten this one above
						// we shouldn't have a parent with a different share status, so no need to go higher.
						if (this != item)
						{
							SharableNode sharableNode = item as SharableNode;
							if (sharableNode != null && sharableNode._shared != value)
							{
								statesChanged.Add(sharableNode);
								sharableNode._shared = value;
								sharableNode.SyncVersion = -1;
							}
						}
						return true;
					};
				// The walk runs even when this node's own flag did not change, so reached nodes
				// out of step are brought in line.
				this.Visit(visitor);

				// No event is raised when nothing changed.
				if (statesChanged.Count > 0)
					OnFeedShareStateChanged(statesChanged.ToArray());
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
				// The parent is cast to SharableNode whenever unshared parents are not allowed;
				// only a shared node under an unshared parent is then refused.
				if (value != null &&
						!AllowSharingInUnsharedParent &&
						!((SharableNode)value).Shared &&
						this.Shared)
					throw new NonSharingFoldersCannotContainSharableItems();
				base.Parent = value;
			}
		}

		protected virtual bool AllowSharingInUnsharedParent { get { return false; } }

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<SharableNode>(
				1,
				delegate(StreamingReader reader, object o)
				{
					SharableNode sn = (SharableNode)o;
					reader.ReadIntoObjectContents<FeedNode>(sn);
					// The flag follows the base contents, in the same order the writer below uses.
					sn._shared = reader.ReadBool();

					return sn;
				},
				delegate (StreamingWriter writer, object o)
				{						
					SharableNode sn = (SharableNode)o;
					writer.WriteObjectContents<FeedNode>(sn);
					writer.Write(sn._shared);
				});
		}
	}

}
