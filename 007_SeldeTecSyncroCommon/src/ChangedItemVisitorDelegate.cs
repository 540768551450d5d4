/*
 * Turns the visitor into per-type callbacks: instead of subclassing, a caller assigns delegate
 * fields for the change types it cares about and passes this object to each item's Visit. Every
 * override first calls the empty base overload and then invokes its matching delegate only if that
 * delegate is set, so an unassigned field makes that item type a no-op. The subscription V2
 * overload is the one case that falls back to a second field.
 */
namespace SeldeTec.Syncro.Common
{
	public class ChangedItemVisitorDelegate : ChangedItemVisitor
	{
		/// <summary>
		/// Generic callback shape shared by every field; one typed instance per change type lets a
		/// handler receive the concrete item without casting.
		/// </summary>
		public delegate void VisitNode<NodeType>(NodeType node);

		/// <summary>
		/// All fields start null and are read on each Visit call, so a callback can be assigned or
		/// swapped between visits and takes effect on the next item.
		/// </summary>
		public VisitNode<NewsItemChanged.NoLongerInFeed> VisitNewsItemNoLongerInFeed;
		public VisitNode<NewsItemChanged.StateChanged> VisitNewsItemStateChanged;
		public VisitNode<SubscriptionChanged> VisitSubscriptionChanged;
		public VisitNode<SubscriptionChangedV2> VisitSubscriptionChangedV2;
		public VisitNode<FolderChanged> VisitFolderChanged;
		public VisitNode<TreeItemMoved> VisitTreeItemMoved;
		public VisitNode<TaggedItemChanged> VisitTaggedItemChanged;
		public VisitNode<TaggedItemChanged.TagAdded> VisitTagAdded;
		public VisitNode<TaggedItemChanged.TagRemoved> VisitTagRemoved;
		public VisitNode<TaggedItemChanged.TaggedItemAdded> VisitTaggedItemAdded;
		public VisitNode<TaggedItemChanged.TaggedItemEdited> VisitTaggedItemEdited;
		/// <summary>
		/// These two fields handle the TaggedItemTagsAdded and TaggedItemTagsRemoved types despite
		/// their singular names.
		/// </summary>
		public VisitNode<TaggedItemChanged.TaggedItemTagsAdded> VisitTaggedItemTagAdded;
		public VisitNode<TaggedItemChanged.TaggedItemTagsRemoved> VisitTaggedItemTagRemoved;
		public VisitNode<TaggedItemChanged.TaggedItemRemoved> VisitTaggedItemRemoved;
		public VisitNode<TaggedItemChanged.TaggedItemPosted> VisitTaggedItemPosted;
		public VisitNode<PriorityStateChanged> VisitPriorityStateChanged;
		public VisitNode<PriorityAddEditSearchTerm> VisitPriorityAddEditSearchTerm;
		public VisitNode<PriorityRemoveSearchTerm> VisitPriorityRemoveSearchTerm;

		public override void Visit(PriorityStateChanged item)
		{
			// The base overload is empty, so this call does nothing; the null check decides
			// whether anything runs.
			base.Visit(item);
			if (VisitPriorityStateChanged != null)
				VisitPriorityStateChanged(item);
		}

		public override void Visit(PriorityAddEditSearchTerm item)
		{
			base.Visit(item);
			if (VisitPriorityAddEditSearchTerm != null)
				VisitPriorityAddEditSearchTerm(item);
		}

		public override void Visit(PriorityRemoveSearchTerm item)
		{
			base.Visit(item);
			if (VisitPriorityRemoveSearchTerm != null)
				VisitPriorityRemoveSearchTerm(item);
		}


		/// <summary>
		/// Runs only when Visit is called with an item whose static type is TaggedItemChanged
		/// itself; the more specific tagged overloads go to their own fields.
		/// </summary>
		public override void Visit(TaggedItemChanged item)
		{
			base.Visit(item);
			if (VisitTaggedItemChanged != null)
				VisitTaggedItemChanged(item);
		}

		public override void Visit(TaggedItemChanged.TaggedItemTagsAdded item)
		{
			base.Visit(item);
			if (VisitTaggedItemTagAdded != null)
				VisitTaggedItemTagAdded(item);
		}

		public override void Visit(TaggedItemChanged.TaggedItemTagsRemoved item)
		{
			base.Visit(item);
			if (VisitTaggedItemTagRemoved != null)
				VisitTaggedItemTagRemoved(item);
		}

		public override void Visit(TaggedItemChanged.TaggedItemRemoved item)
		{
			base.Visit(item);
			if (VisitTaggedItemRemoved != null)
				VisitTaggedItemRemoved(item);
		}

		public override void Visit(TaggedItemChanged.TaggedItemPosted item)
		{
			base.Visit(item);
			if (VisitTaggedItemPosted != null)
				VisitTaggedItemPosted(item);
		}

		public override void Visit(TaggedItemChanged.TaggedItemEdited item)
		{
			base.Visit(item);
			if (VisitTaggedItemEdited != null)
				VisitTaggedItemEdited(item);
		}

		public override void Visit(TaggedItemChanged.TaggedItemAdded item)
		{
			base.Visit(item);
			if (VisitTaggedItemAdded != null)
				VisitTaggedItemAdded(item);
		}

		public override void Visit(TaggedItemChanged.TagRemoved item)
		{
			base.Visit(item);
			if (VisitTagRemoved != null)
				VisitTagRemoved(item);
		}

		public override void Visit(TaggedItemChanged.TagAdded item)
		{
			base.Visit(item);
			if (VisitTagAdded != null)
				VisitTagAdded(item);
		}

		public override void Visit(NewsItemChanged.StateChanged item)
		{
			base.Visit(item);
			if (VisitNewsItemStateChanged != null)
				VisitNewsItemStateChanged(item);
		}

		public override void Visit(NewsItemChanged.NoLongerInFeed item)
		{
			base.Visit(item);
			if (VisitNewsItemNoLongerInFeed != null)
				VisitNewsItemNoLongerInFeed(item);
		}

		public override void Visit(SubscriptionChanged item)
		{
			base.Visit(item);
			if (VisitSubscriptionChanged != null)
				VisitSubscriptionChanged(item);
		}

		public override void Visit(SubscriptionChangedV2 item)
		{
			base.Visit(item);
			// A V2 item goes to its own callback when one is set; otherwise it is passed to the V1
			// subscription callback, which accepts it because SubscriptionChangedV2 derives from
			// SubscriptionChanged. At most one of the two runs.
			if (VisitSubscriptionChangedV2 != null)
				VisitSubscriptionChangedV2(item);
			else if (VisitSubscriptionChanged != null)
				VisitSubscriptionChanged(item);
		}

		public override void Visit(FolderChanged item)
		{
			base.Visit(item);
			if (VisitFolderChanged != null)
				VisitFolderChanged(item);
		}

		public override void Visit(TreeItemMoved item)
		{
			base.Visit(item);
			if (VisitTreeItemMoved != null)
				VisitTreeItemMoved(item);
		}
	}

}
