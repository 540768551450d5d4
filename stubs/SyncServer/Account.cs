// Stands in for the sync server that SyncroManager talks to, which is outside code not available
// here: one account with its change records, versions and current state.
using System;
using System.Collections.Generic;
using System.IO;
using SeldeTec.Syncro.Common;
using SeldeTec.Utility.Serialization.Streaming;

namespace SyncServer
{
	/// <summary>
	/// One account: every change record stored with the server version it was stored at, and the
	/// current state those records leave, one record per id, for full syncs.
	/// </summary>
	public sealed class Account
	{
		public readonly string Username;
		public readonly Guid PasswordHash;

		/// <summary>
		/// Sent as the expiry date: the stand-in serves no registration, so it never answers "does
		/// not expire" (DateTime.MinValue).
		/// </summary>
		public readonly DateTime Opened = DateTime.Now;

		/// <summary>
		/// Goes up by one for each request that brings changes.
		/// </summary>
		public int Version;

		/// <summary>
		/// Every record stored, in arrival order, VersionUpdated set to the version it was stored
		/// at. Priority records are stored as the server's totals.
		/// </summary>
		private readonly List<VersionedItem> _log = new List<VersionedItem>();

		/// <summary>
		/// Folders and subscriptions as they stand (copies, ChangeType Added); siblings keep
		/// their order in this list.
		/// </summary>
		private readonly List<TreeItemChanged> _tree = new List<TreeItemChanged>();
		private readonly Dictionary<Guid, NewsItemChanged.StateChanged> _readStates = new Dictionary<Guid, NewsItemChanged.StateChanged>();
		private readonly List<TaggedItemChanged.TagAdded> _tags = new List<TaggedItemChanged.TagAdded>();
		/// <summary>
		/// Tagged items as they stand, each with its tags in Tags.
		/// </summary>
		private readonly Dictionary<Guid, TaggedItemChanged.TaggedItemAdded> _taggedItems = new Dictionary<Guid, TaggedItemChanged.TaggedItemAdded>();
		private readonly List<PriorityAddEditSearchTerm> _searchTerms = new List<PriorityAddEditSearchTerm>();
		/// <summary>
		/// Per subscription: the points the clients have sent, added up, and the latest published
		/// count.
		/// </summary>
		private readonly Dictionary<Guid, PriorityStateChanged> _priorities = new Dictionary<Guid, PriorityStateChanged>();

		private readonly ChangedItemVisitorDelegate _apply;

		public Account(string username, Guid passwordHash)
		{
			this.Username = username;
			this.PasswordHash = passwordHash;
			this._apply = new ChangedItemVisitorDelegate()
				{
					VisitFolderChanged = PutTreeItem,
					VisitSubscriptionChanged = PutTreeItem,
					VisitTreeItemMoved = MoveTreeItem,
					VisitNewsItemStateChanged = item => this._readStates[item.Id] = item,
					VisitTagAdded = item =>
					{
						if (!this._tags.Exists(tag => tag.TagName == item.TagName))
							this._tags.Add(item);
					},
					VisitTagRemoved = item => this._tags.RemoveAll(tag => tag.TagName == item.TagName),
					VisitTaggedItemAdded = PutTaggedItem,
					VisitTaggedItemEdited = PutTaggedItem,
					VisitTaggedItemTagAdded = item => ForTaggedItem(item.Id, tagged =>
					{
						foreach (var tag in item.TagNames)
						{
							if (!tagged.Tags.Contains(tag))
								tagged.Tags.Add(tag);
						}
					}),
					VisitTaggedItemTagRemoved = item => ForTaggedItem(item.Id, tagged => tagged.Tags.RemoveAll(tag => Array.IndexOf(item.TagNames, tag) >= 0)),
					VisitTaggedItemPosted = item => ForTaggedItem(item.Id, tagged => tagged.CommunityPostId = item.BlogEntryId),
					VisitTaggedItemRemoved = item => this._taggedItems.Remove(item.Id),
					VisitPriorityAddEditSearchTerm = item =>
					{
						int at = this._searchTerms.FindIndex(term => term.Id == item.Id);
						if (at < 0)
							this._searchTerms.Add(item);
						else
							this._searchTerms[at] = item;
					},
					VisitPriorityRemoveSearchTerm = item => this._searchTerms.RemoveAll(term => term.Id == item.Id),
					VisitPriorityStateChanged = AddPoints,
				};
		}

		/// <summary>
		/// Stores what the request brings and answers it: a full sync of the current state for a
		/// new or reset journal (version -1) or a version the server never gave, else the records
		/// stored since the client's version that this request did not bring.
		/// </summary>
		public SyncResponse Answer(SyncRequest request)
		{
			var response = new SyncResponse() { ExpiryDate = this.Opened };
			if (request.PasswordHash != this.PasswordHash)
			{
				response.ErrorMessage = String.Format("The password for the account \"{0}\" is not correct.", this.Username);
				return response;
			}

			int clientVersion = request.ChangeList.Version;
			response.FullSync = clientVersion == -1 || clientVersion > this.Version;

			var brought = new HashSet<VersionedItem>(request.ChangeList.ChangedItems);
			if (brought.Count > 0)
			{
				this.Version++;
				foreach (var item in request.ChangeList.ChangedItems)
				{
					item.VersionUpdated = this.Version;
					item.Visit(this._apply);
					var points = item as PriorityStateChanged;
					this._log.Add(points == null ? item : Copy(this._priorities[points.Id]));
				}
			}

			response.ChangeList.Version = this.Version;
			response.ChangeList.ChangedItems = response.FullSync ? this.State() : this.Since(clientVersion, brought);
			return response;
		}

		/// <summary>
		/// The current state, one record per id: the client sorts the folders and subscriptions
		/// parent first by ParentNode and NextSibling, and takes a tagged item's tags from the
		/// TaggedItemTagsAdded that follows it.
		/// </summary>
		private List<VersionedItem> State()
		{
			var state = new List<VersionedItem>();
			for (int i = 0; i < this._tree.Count; i++)
			{
				var node = this._tree[i];
				int next = this._tree.FindIndex(i + 1, sibling => sibling.ParentNode == node.ParentNode);
				node.NextSibling = next < 0 ? Guid.Empty : this._tree[next].Id;
				state.Add(node);
			}
			foreach (var item in this._readStates.Values)
				state.Add(item);
			foreach (var tag in this._tags)
				state.Add(tag);
			foreach (var tagged in this._taggedItems.Values)
			{
				state.Add(tagged);
				if (tagged.Tags.Count > 0)
					state.Add(new TaggedItemChanged.TaggedItemTagsAdded(tagged.Id, tagged.VersionUpdated, tagged.Tags.ToArray()));
			}
			foreach (var term in this._searchTerms)
				state.Add(term);
			foreach (var points in this._priorities.Values)
				state.Add(points);
			return state;
		}

		/// <summary>
		/// The records stored after the given version that the request did not bring; the
		/// priority totals are the server's own, so a client also gets the totals its points went
		/// into, which it takes over its own sum. The client keeps only the first folder or
		/// subscription record per id, so those go as one record in the place of the first,
		/// holding the latest; an add later removed keeps both, which the client drops together
		/// with what was added under it.
		/// </summary>
		private List<VersionedItem> Since(int version, HashSet<VersionedItem> brought)
		{
			var records = new List<VersionedItem>();
			var firstAt = new Dictionary<Guid, int>();
			foreach (var item in this._log)
			{
				if (item.VersionUpdated <= version || brought.Contains(item))
					continue;

				var treeItem = item as TreeItemChanged;
				int at;
				if (treeItem == null)
				{
					records.Add(item);
				}
				else if (!firstAt.TryGetValue(treeItem.Id, out at))
				{
					firstAt[treeItem.Id] = records.Count;
					records.Add(treeItem);
				}
				else
				{
					var first = (TreeItemChanged)records[at];
					if (treeItem.ChangeType == ChangeType.Removed && first.ChangeType == ChangeType.Added)
					{
						firstAt[treeItem.Id] = records.Count;
						records.Add(treeItem);
					}
					else
					{
						var latest = Copy(treeItem);
						if (first.ChangeType == ChangeType.Added)
							latest.ChangeType = ChangeType.Added;
						records[at] = latest;
					}
				}
			}
			return records;
		}

		/// <summary>
		/// Adds or edits a folder or subscription, or removes it with everything under it. An
		/// edit under the same parent keeps its place; otherwise the item goes before its next
		/// sibling, or last.
		/// </summary>
		private void PutTreeItem(TreeItemChanged item)
		{
			if (item.ChangeType == ChangeType.Removed)
			{
				RemoveTreeItem(item.Id);
				return;
			}

			int at = this._tree.FindIndex(node => node.Id == item.Id);
			var current = Copy(item);
			current.ChangeType = ChangeType.Added;
			if (at >= 0 && this._tree[at].ParentNode == item.ParentNode)
			{
				this._tree[at] = current;
				return;
			}
			if (at >= 0)
				this._tree.RemoveAt(at);
			Place(current, item.NextSibling);
		}

		private void MoveTreeItem(TreeItemMoved item)
		{
			int at = this._tree.FindIndex(node => node.Id == item.Id);
			if (at < 0)
				return;
			var moving = this._tree[at];
			this._tree.RemoveAt(at);
			moving.ParentNode = item.NewParentNode;
			moving.VersionUpdated = item.VersionUpdated;
			Place(moving, item.NewNextSibling);
		}

		private void Place(TreeItemChanged node, Guid nextSibling)
		{
			int before = nextSibling == Guid.Empty ? -1 : this._tree.FindIndex(sibling => sibling.Id == nextSibling && sibling.ParentNode == node.ParentNode);
			if (before < 0)
				this._tree.Add(node);
			else
				this._tree.Insert(before, node);
		}

		private void RemoveTreeItem(Guid id)
		{
			this._tree.RemoveAll(node => node.Id == id);
			foreach (var child in this._tree.FindAll(node => node.ParentNode == id))
				RemoveTreeItem(child.Id);
		}

		/// <summary>
		/// An add or edit replaces the item's details and keeps its tags; the client ignores an
		/// edit of an item it does not have, and so does this.
		/// </summary>
		private void PutTaggedItem(TaggedItemChanged.TaggedItemDetails item)
		{
			TaggedItemChanged.TaggedItemAdded current;
			bool known = this._taggedItems.TryGetValue(item.Id, out current);
			if (!known && item is TaggedItemChanged.TaggedItemEdited)
				return;

			this._taggedItems[item.Id] = new TaggedItemChanged.TaggedItemAdded()
				{
					Id = item.Id,
					VersionUpdated = item.VersionUpdated,
					ReadState = item.ReadState,
					Title = item.Title,
					Description = item.Description,
					Category = item.Category,
					SubscriptionTitle = item.SubscriptionTitle,
					SubscriptionWebsiteLink = item.SubscriptionWebsiteLink,
					ArticleWebsiteLink = item.ArticleWebsiteLink,
					PublicationDate = item.PublicationDate,
					Comment = item.Comment,
					CommunityPostId = known ? current.CommunityPostId : item.CommunityPostId,
					Tags = known ? current.Tags : new List<string>(),
				};
		}

		private void ForTaggedItem(Guid id, Action<TaggedItemChanged.TaggedItemAdded> change)
		{
			TaggedItemChanged.TaggedItemAdded tagged;
			if (this._taggedItems.TryGetValue(id, out tagged))
				change(tagged);
		}

		/// <summary>
		/// The local points a client sends are added to the server's total for the subscription;
		/// the published count is taken as sent.
		/// </summary>
		private void AddPoints(PriorityStateChanged item)
		{
			PriorityStateChanged total;
			if (!this._priorities.TryGetValue(item.Id, out total))
			{
				total = new PriorityStateChanged() { Id = item.Id, AccumulatedPointsServer = 0 };
				this._priorities[item.Id] = total;
			}
			total.AccumulatedPointsServer += item.AccumulatedPointsLocal ?? 0;
			if (item.ArticlesPublished != null)
				total.ArticlesPublished = item.ArticlesPublished;
			total.VersionUpdated = item.VersionUpdated;
		}

		/// <summary>
		/// A copy of a record, made through the stream format.
		/// </summary>
		private static T Copy<T>(T item) where T : VersionedItem
		{
			var stream = new MemoryStream();
			new StreamingWriter(stream, SyncroIdentityPolicy.Instance).Write<VersionedItem>(item, SerializationHint.Object);
			stream.Position = 0;
			return (T)new StreamingReader(stream, SyncroIdentityPolicy.Instance).Read<VersionedItem>(SerializationHint.Object);
		}
	}
}
