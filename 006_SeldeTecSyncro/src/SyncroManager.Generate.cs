using System;
using System.Collections.Generic;

using SeldeTec.Utility.Collections;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.Syncro.Common;

namespace SeldeTec.Syncro
{
	public partial class SyncroManager
	{
		/// <summary>
		/// Journals a folder as a FolderChanged record (the caller has checked its share state). A
		/// search-term change arrives as a dirtied root with the list's EventInfo and is journaled
		/// as search-term records instead.
		/// </summary>
		private void GenFolderNodeChanged(FolderNode item, FeedNode.EventType eventType, object extraInfo, bool ignoreShareState, List<VersionedItem> itemsToWrite)
		{
			var searchTermsChanged = extraInfo as EventingList<SearchTerm>.EventInfo;
			if (searchTermsChanged != null)
			{
				foreach (var searchTerm in searchTermsChanged.Items)
				{
					if (searchTermsChanged.Change == EventingList<SearchTerm>.ChangeType.Added)
					{
						var addEdit = new PriorityAddEditSearchTerm();
						addEdit.Id = searchTerm.Id;
						addEdit.VersionUpdated = this._rootNode.SyncVersion;
						addEdit.Context = Context.Add;
						addEdit.SearchTerm = searchTerm.QueryText;
						addEdit.BoostDirection = (int)searchTerm.PriorityBoostDirection;
						itemsToWrite.Add(addEdit);
					}
					else
					{
						var remove = new PriorityRemoveSearchTerm();
						remove.Id = searchTerm.Id;
						remove.VersionUpdated = this._rootNode.SyncVersion;
						itemsToWrite.Add(remove);
					}
				}
				return;
			}

			var fc = new FolderChanged();
			// A move event cannot be converted and writes nothing.
			if (TryConvertToSyncroState(eventType, out fc.ChangeType))
			{
				fc.Id = item.Id;
				fc.Title = item.Title;
				// The root has no parent and goes as an empty parent id.
				fc.ParentNode = item.Parent == null ? Guid.Empty : item.Parent.Id;
				fc.NextSibling = item.NextSharableSiblingNode == null ? Guid.Empty : item.NextSharableSiblingNode.Id;
				fc.VersionUpdated = this._rootNode.SyncVersion;

				itemsToWrite.Add(fc);
			}
		}

		/// <summary>
		/// Journals a change of the tag list (a TagsEventInfo) as one TagAdded or TagRemoved per
		/// tag; other changes of the tagged items manager write nothing.
		/// </summary>
		private void GenTaggedItemsChanged(TaggedItemManager taggedItems, FeedNode.EventType eventType, object extraInfo, List<VersionedItem> itemsToWrite)
		{
			var tagsChanged = extraInfo as TaggedItemManager.TagsEventInfo;
			if (tagsChanged == null)
				return;

			foreach (var tagInfo in tagsChanged.EventInfo.Items)
			{
				if (tagsChanged.EventInfo.Change == EventingList<TagInfo>.ChangeType.Added)
				{
					itemsToWrite.Add(new TaggedItemChanged.TagAdded(tagInfo.TagName, this._rootNode.SyncVersion));
				}
				else
				{
					itemsToWrite.Add(new TaggedItemChanged.TagRemoved(tagInfo.TagName, this._rootNode.SyncVersion));
				}
			}
		}

		/// <summary>
		/// Convert a news item's read state into a syncro state, the reverse of
		/// TrySyncStateToNewsState.
		/// </summary>
		/// <param name="newsItem">The item (or tagged item) whose read state is converted</param>
		/// <param name="state">The syncro value</param>
		/// <returns>true if the value could be reliably converted</returns>
		private bool TryConvertToSyncroState(NewsFeedItemNode newsItem, out NewsItemChanged.State state)
		{
			bool returnedValue = true;

			switch (newsItem.UserReadState)
			{
			case ReadState.Read:
				state = NewsItemChanged.State.Read;
				break;
			case ReadState.Unread:
				state = NewsItemChanged.State.Unread;
				break;
			case ReadState.Updated:
				state = NewsItemChanged.State.Updated;
				break;
			default:
				returnedValue = false;
				state = NewsItemChanged.State.Unread;
				break;
			}

			return returnedValue;
		}
	}
}
