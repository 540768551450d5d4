/*
 * Base visitor over the change item types, with one empty virtual Visit overload per type. Each
 * item's Visit override calls visitor.Visit(this), so the compile-time type of the item picks the
 * overload. Subclasses override just the overloads they need, and the items they leave out do
 * nothing.
 */
namespace SeldeTec.Syncro.Common
{
	public class ChangedItemVisitor
	{
		public virtual void Visit(NewsItemChanged.NoLongerInFeed item)
		{
		}
		public virtual void Visit(NewsItemChanged.StateChanged item)
		{
		}
		public virtual void Visit(SubscriptionChanged item)
		{
		}
		/// <summary>
		/// SubscriptionChangedV2 items come here, not to the SubscriptionChanged overload, because
		/// their own Visit override passes the V2 type.
		/// </summary>
		public virtual void Visit(SubscriptionChangedV2 item)
		{
		}
		public virtual void Visit(FolderChanged item)
		{
		}
		public virtual void Visit(TreeItemMoved item)
		{
		}
		public virtual void Visit(TaggedItemChanged item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TagAdded item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TagRemoved item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TaggedItemAdded item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TaggedItemEdited item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TaggedItemTagsAdded item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TaggedItemTagsRemoved item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TaggedItemRemoved item)
		{
		}
		public virtual void Visit(TaggedItemChanged.TaggedItemPosted item)
		{
		}
		public virtual void Visit(PriorityStateChanged item)
		{
		}
		public virtual void Visit(PriorityAddEditSearchTerm item)
		{
		}
		public virtual void Visit(PriorityRemoveSearchTerm item)
		{
		}
	}
}
