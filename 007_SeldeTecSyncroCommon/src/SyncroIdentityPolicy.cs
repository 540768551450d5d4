/*
 * Gives each serializable change type, plus Uri and the item list, a fixed Int16 identity through
 * the mapped identity policy, and exposes the policy as one shared instance.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	public sealed class SyncroIdentityPolicy : MappedIdentityPolicy<Int16>
	{
		private SyncroIdentityPolicy() : base()
		{
			// Each number pairs with one type, and no type takes 18. TreeItemChanged,
			// PrioritySearchChange and VersionedItem are not listed; they are written only inside
			// the contents of their concrete subclasses.
			Register(
				new IdentityMapping(1, typeof(NewsItemChanged.StateChanged)),
				new IdentityMapping(2, typeof(FolderChanged)),
				new IdentityMapping(3, typeof(SubscriptionChanged)),
				new IdentityMapping(4, typeof(Uri)),
				new IdentityMapping(5, typeof(List<VersionedItem>)),
				new IdentityMapping(6, typeof(TreeItemMoved)),
				new IdentityMapping(7, typeof(NewsItemChanged.NoLongerInFeed)),
				new IdentityMapping(8, typeof(TaggedItemChanged.TagAdded)),
				new IdentityMapping(9, typeof(TaggedItemChanged.TaggedItemAdded)),
				new IdentityMapping(10, typeof(TaggedItemChanged.TaggedItemEdited)),
				new IdentityMapping(11, typeof(TaggedItemChanged.TaggedItemTagsRemoved)),
				new IdentityMapping(12, typeof(TaggedItemChanged.TagRemoved)),
				new IdentityMapping(13, typeof(TaggedItemChanged.TaggedItemTagsAdded)),
				new IdentityMapping(14, typeof(TaggedItemChanged.TaggedItemRemoved)),
				new IdentityMapping(15, typeof(TaggedItemChanged.TaggedItemPosted)),
				new IdentityMapping(16, typeof (SubscriptionChangedV2)),
				new IdentityMapping(17, typeof (PriorityAddEditSearchTerm)),
				new IdentityMapping(19, typeof (PriorityRemoveSearchTerm)),
				new IdentityMapping(20, typeof (PriorityStateChanged))
				);
		}
		/// <summary>
		/// Built once during type initialization; the private constructor makes this field the only
		/// way to obtain the policy.
		/// </summary>
		public static SyncroIdentityPolicy Instance = new SyncroIdentityPolicy();
	}
}
