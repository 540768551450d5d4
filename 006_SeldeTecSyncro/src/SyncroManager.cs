using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Threading;

using SeldeTec.Utility.Net;
using SeldeTec.Utility.Threading;
using SeldeTec.Utility.Serialization.Streaming;
using SeldeTec.Utility.Monitoring;
using SeldeTec.FeedCore.NodeTree;
using SeldeTec.FeedCore.Journaling;
using SeldeTec.Syncro.Common;

namespace SeldeTec.Syncro
{
	public partial class SyncroManager : IDisposable
	{
		#region Inner Classes
		/// <summary>
		/// Describes what type of method the sync will be doing the work.
		/// </summary>
		public enum ExecutionContext
		{
			Thread, ThreadPool
		}

		/// <summary>
		/// When clearing the content on the journal, there are two modes it can operate in
		/// </summary>
		public enum ClearJournalOf
		{
			/// <summary>
			/// All the content on the journal is cleared
			/// </summary>
			AllItems,
			/// <summary>
			/// Only content relating to tree items (not search terms, etc.) is cleared
			/// </summary>
			TreeItemsOnly,
		}


		/// <summary>
		/// class to enable suspend and resume
		/// </summary>
		class SuspendEvents : IDisposable
		{
			/// <summary>
			/// The manager whose _ignoreFeedChanges flag is overridden for the lifetime of this
			/// object.
			/// </summary>
			private SyncroManager _sm;
			/// <summary>
			/// Holds the flag value seen at construction; null once restored, so a second Dispose
			/// leaves the flag alone.
			/// </summary>
			private bool? _oldSuspendFlag;
			public SuspendEvents(SyncroManager sm)
			{
				_sm = sm;
				// Captures the previous value so nested Suspend scopes restore correctly: an inner
				// scope puts back true rather than clearing the outer suspension.
				_oldSuspendFlag = sm._ignoreFeedChanges;
				_sm._ignoreFeedChanges = true;
			}
			#region IDisposable Members

			/// <summary>
			/// Restores the captured flag only once; calling Dispose again has no effect.
			/// </summary>
			public void Dispose()
			{
				if (_oldSuspendFlag != null)
				{
					_sm._ignoreFeedChanges = _oldSuspendFlag.Value;
					_oldSuspendFlag = null;
				}
			}

			#endregion
		}

		/// <summary>
		/// Sort key for a server tree change. High is the depth below the nearest parent that
		/// appears in the same change set; Low is the count of following siblings reachable through
		/// NextSibling links within the set. For example, a folder at the top with two later
		/// siblings gets High 0 and Low 2.
		/// </summary>
		class SortValue
		{
			/// <summary>
			/// Re-entrancy guard so a parent or sibling cycle in the server data ends the recursion
			/// instead of overflowing the stack.
			/// </summary>
			private bool _inCalculate = false;
			public readonly TreeItemChanged TreeItemChanged;
			private int _low = 0;
			/// <summary>
			/// -1 marks "not yet calculated"; CalculateKeyValues sets it to 0 or more before
			/// anything else.
			/// </summary>
			private int _high = -1;

			public SortValue(TreeItemChanged tic)
			{
				this.TreeItemChanged = tic;
			}

			/// <summary>
			/// True once CalculateKeyValues has set _high; a node met again mid-calculation in a
			/// cycle also reads as calculated, with its partial values.
			/// </summary>
			public bool IsCalculated
			{
				get { return !(this._high == -1); }
			}

			/// <summary>
			/// Fills High and Low by walking parent and next-sibling links through nodesMap,
			/// calculating those first when needed. Links to ids missing from the map add nothing,
			/// so such a node counts as top level or last.
			/// </summary>
			public void CalculateKeyValues(Dictionary<Guid, SortValue> nodesMap)
			{
				if (this._inCalculate)
					return;

				try
				{
					this._inCalculate = true;
					// Set before recursing so that a cycle back to this node sees it as calculated
					// and reads High 0 instead of recursing again.
					this._high = 0;

					SortValue parent;
					if (this.TreeItemChanged.ParentNode != Guid.Empty && nodesMap.TryGetValue(this.TreeItemChanged.ParentNode, out parent))
					{
						if (!parent.IsCalculated)
							parent.CalculateKeyValues(nodesMap);

						// A child always sorts after its parent: depth is parent depth plus one.
						this._high = parent.High + 1;
					}

					this._low = 0;
					SortValue nextSibling;
					if (this.TreeItemChanged.NextSibling != Guid.Empty && nodesMap.TryGetValue(this.TreeItemChanged.NextSibling, out nextSibling))
					{
						if (!nextSibling.IsCalculated)
							nextSibling.CalculateKeyValues(nodesMap);

						// Each following sibling adds one, so the last sibling in a chain has Low
						// 0 and the first has the largest Low.
						this._low += nextSibling.Low + 1;
					}
				}
				finally
				{
					// Cleared even on exception so the node can be recalculated later.
					this._inCalculate = false;
				}
			}

			public int High
			{
				get { return this._high; }
			}

			public int Low
			{
				get { return this._low; }
			}
		}
		#endregion

		#region vars
		/// <summary>
		/// flag for supporting diagnostic logging
		/// </summary>
		private bool _loggingEnabled = false;
		/// <summary>
		/// Subscription ids mapped to the local points included in the last request; once the
		/// server accepts the request, those subscriptions move local points into the server total.
		/// </summary>
		private Dictionary<Guid, int> _subsLocalPointsSent = new Dictionary<Guid, int>();

		/// <summary>
		/// Changes that we should write but are deferred because journaling might
		/// still be loading.
		/// </summary>
		private List<VersionedItem> _deferredItemsToWrite = new List<VersionedItem>();

		/// <summary>
		/// the last sync response we received from the server
		/// </summary>
		private SyncResponse _lastSyncResponse;

		/// <summary>
		/// manages when to tell a sync object to start a server check
		/// </summary>
		private ServerSyncTriggerPolicy _syncTrigger;

		/// <summary>
		/// the root node we are operating on
		/// </summary>
		private RootNode _rootNode;

		/// <summary>
		/// the settings to use for the SyncroManager object - created by the caller.
		/// </summary>
		private SyncroSettings _settings;

		/// <summary>
		/// thread locking object
		/// </summary>
		private object _lockObject = new object();

		/// <summary>
		/// flag to inidicate that feed changes should be ignored
		/// because it might have something to do with items being added by the server sync
		/// </summary>
		private bool _ignoreFeedChanges;

		/// <summary>
		/// a flag to indicate if the sync code is running.
		/// </summary>
		private bool _synchronizing;

		/// <summary>
		/// Last read state journaled for each news item, so a dirtied event that leaves the read
		/// state unchanged writes no new state change.
		/// </summary>
		private Dictionary<Guid, ReadState> _cachedStates = new Dictionary<Guid, ReadState>();

		/// <summary>
		/// Records the last know error to prevent trying to keep pushing it up
		/// </summary>
		private string _lastDisplayedErrorMessage = String.Empty;

		/// <summary>
		/// Error from the last attempt to get the changes from the server
		/// </summary>
		private string _lastErrorMessage = String.Empty;

		/// <summary>
		/// Changes that have happened as a result of a user operation, but have yet to be processed into
		/// the sync journal are in this queue.
		/// </summary>
		private List<FeedNode.FeedNodeChangedEventArgs> _eventsToProcess = new List<FeedNode.FeedNodeChangedEventArgs>();
		#endregion

		#region ctors
		/// <summary>
		/// Requires a root node, a non-empty username, a server location and a trigger policy.
		/// Subscribes to tree changes and trigger events, so Dispose must run to detach from the
		/// root node.
		/// </summary>
		public SyncroManager(SyncroSettings settings, RootNode rootNode, ServerSyncTriggerPolicy syncTrigger)
		{
			// The parameter name passed to the exception does not match the argument being
			// checked; callers see "settings.RootNode".
			if (rootNode == null)
				throw new ArgumentNullException("settings.RootNode");

			// Only the settings username is checked here; the Username property later reads and
			// writes the same settings.
			if (settings.Username == null || settings.Username == String.Empty)
				throw new ArgumentNullException("Synchronization username must be set.");

			if (settings.ServerLocation == null)
				throw new ArgumentNullException("Synchronization server location must be set.");

			if (syncTrigger == null)
				throw new ArgumentNullException("syncTrigger");

			// Assigned before the subscriptions below so the handlers never run against unset
			// fields.
			this._syncTrigger = syncTrigger;
			this._rootNode = rootNode;
			this._settings = settings;

			// Every later tree change reaches node_FeedNodeChanged; changes are queued there and
			// journaled in ProcessEvents.
			this._rootNode.FeedNodeChanged += new FeedNode.FeedNodeChangedEventHandler(node_FeedNodeChanged);
			// The trigger policy decides when a sync runs; its Sync event is the entry point for
			// both immediate and queued syncs.
			_syncTrigger.Sync += new ServerSyncTriggerPolicy.SyncEventHandler(_syncTrigger_Sync);

			// force journalling
			this.JournalingStreamer.Stream.Seek(0, SeekOrigin.End);

			// cache the ReadState values for the read feed items
			var visitor = new FeedNodeVisitorDelegate()
				{
					VisitNewsFeedItemNode = item =>
					{
						// Seeds the cache with the current read state of every item, so the first
						// dirtied event on an unchanged item writes nothing.
						this._cachedStates[item.Id] = item.UserReadState;
						// Returning true continues the visit into the rest of the tree.
						return true;
					}
				};
			// Runs over the whole tree once at construction; cost grows with the number of news
			// items.
			this._rootNode.Visit(visitor);
		} 
		#endregion

		#region properties
		/// <summary>
		/// Flag to indicate if logging of the service session should be enabled.
		/// </summary>
		/// <remarks>This is diagnostic information.</remarks>
		public bool LoggingEnabled
		{
			// Gates the per-item Log output in LogItemsToSend, LogChangeItemStored and
			// LogIgnoreFeedChange.
			get { return this._loggingEnabled; }
			set { this._loggingEnabled = value; }
		}

		/// <summary>
		/// Get tthe date that the feedghost registration expires, or null if registed i.e. does not expire.
		/// </summary>
		public DateTime? RegistrationExpiry
		{
			// Null when the account does not expire; ProcessSyncChanges maps a server
			// DateTime.MinValue to null.
			get { return this._rootNode.ExpiryDate; }
		}
		#endregion

		#region public api

		/// <summary>
		/// Suspend event generation for the remainder of the lifetime of the returned
		/// object. Until the SuspendEvents object is disposed, events will be ignored.
		/// </summary>
		/// <returns>A SuspendEvents object.</returns>
		/// <remarks>Usage is:
		/// <code>
		/// using (syncroManager.Suspend())
		/// {
		///     ...Do Stuff....
		/// }
		/// </code>
		/// </remarks>
		public IDisposable Suspend()
		{
			// Nests safely: each returned object restores the flag value seen when it was created.
			return new SuspendEvents(this);
		}


		/// <summary>
		/// Clear the content of the local journal - only really used for debugging
		/// </summary>
		public void ClearJournal(ClearJournalOf clearWhat)
		{
			// Values outside the two enum members do nothing.
			switch (clearWhat)
			{
			case ClearJournalOf.AllItems:
				// Also drops the read-state cache, so every item's next state change is journaled
				// again.
				JournalingStreamer.Clear(); //clear the queued changes
				// Without this, items whose state matched the cache would never be re-journaled
				// after the journal is emptied.
				this._cachedStates.Clear();
				break;
			// Rebuilds the journal from its current content, keeping only items that are not
			// TreeItemChanged.
			case ClearJournalOf.TreeItemsOnly:
				// filter to only include removable items in the new journal.
				var journalSr = new SyncRequest() { ChangeList = new ChangeList() };
				// Reads the journal collapsed to the latest priority and news state per id, so
				// duplicates are gone from the rewritten journal.
				this.GenerateChangesList(journalSr.ChangeList);
				// Cleared only after the read above, because GenerateChangesList replays the same
				// stream.
				this.JournalingStreamer.Clear();
				// Writes continue at the stream position left by Clear.
				var filteredWriter = new StreamingWriter(this.JournalingStreamer.Stream);

				foreach (VersionedItem vi in journalSr.ChangeList.ChangedItems)
				{
					// Tree items are dropped; everything else, such as search terms, tags and
					// states, is kept.
					if (!(vi is TreeItemChanged))
					{
						filteredWriter.Write(vi);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Process the SyncResponse and update the node tree to match
		/// </summary>
		/// <param name="message">A string containing a message that should be shown to the user when
		/// something has gone wrong, or an empty string if nothing needs to shown.</param>
		public void ProcessSyncChanges(out string message)
		{
			// Stays empty unless a new, non-empty error has appeared since the last one reported.
			string returnedMessage = String.Empty;

			// TryLock may skip the body when the lock is busy; the message then stays empty and
			// the response remains pending for a later call.
			TryLock.Lock(this._lockObject, delegate
			{
				// Ensure that all the events are processed before handling the incoming info.
				ProcessEvents();

				// Only acts after SynchroniseWithServer has set _synchronizing; the finally below
				// clears it whatever the outcome.
				if (this._synchronizing)
				{
					try
					{
						// Each distinct error is reported once; repeats of the same message return
						// empty.
						if (this._lastErrorMessage != this._lastDisplayedErrorMessage)
						{
							this._lastDisplayedErrorMessage = this._lastErrorMessage;
							if (!String.IsNullOrEmpty(this._lastDisplayedErrorMessage))
							{
								returnedMessage = this._lastDisplayedErrorMessage;
							}
						}

						// Changes are applied only after a response with no error. After a
						// transport failure _lastSyncResponse may still hold an earlier response,
						// but the error message blocks it here.
						if (String.IsNullOrEmpty(this._lastErrorMessage) && this._lastSyncResponse != null)
						{
							// if sent any local points to the server then
							// remove from the local accumulator value

							if (this._subsLocalPointsSent.Count > 0)
							{
								// The request went out and the server accepted it, so the local
								// points sent are now counted on the server.
								var map = new NodeMap(this._rootNode, IncludeNodeType.Subscriptions);
								foreach (var item in this._subsLocalPointsSent)
								{
									SubscriptionNode sn;
									if (map.Subscriptions.TryGetValue(item.Key, out sn))
									{
										// Moves only the amount recorded in _subsLocalPointsSent;
										// points added after the request was built stay local.
										sn.AccumulatedPointsServer += item.Value;
										sn.AccumulatedPointsLocal -= item.Value;
									}
								}
							}

							// The server uses DateTime.MinValue to mean no expiry.
							if (this._lastSyncResponse.ExpiryDate == DateTime.MinValue)
							{
								this._rootNode.ExpiryDate = null;
							}
							else
							{
								this._rootNode.ExpiryDate = this._lastSyncResponse.ExpiryDate;
							}

							// Uses local time, not UTC.
							this._rootNode.LastSuccessfulSync = DateTime.Now;

							// Server-driven edits must not be journaled back as user changes; the
							// previous flag value is restored on exit.
							using (Suspend())
							{
								// Already set by Suspend(); assigned again here for the same
								// effect.
								this._ignoreFeedChanges = true;

								// Transfer the items from the last sync to the local control.
								if (this._lastSyncResponse.ChangeList.ChangedItems.Count > 0)
								{
									// Folder and subscription adds, edits and removes; handled
									// apart from moves, which are applied after them.
									List<TreeItemChanged> removableItems = new List<TreeItemChanged>();

									// serverNewsChanges
									var newsItems = new List<NewsItemChanged.StateChanged>();

									// items
									var treeItemMoves = new List<TreeItemMoved>();

									// tagged items
									var taggedItems = new List<TaggedItemChanged>();

									// priority state
									var stateChanges = new List<PriorityStateChanged>();

									// Search-term changes are applied straight away during the
									// visit; the other kinds are collected into lists and applied
									// in a fixed order below.
									var visitor = new ChangedItemVisitorDelegate()
											{
												VisitNewsItemStateChanged = item => newsItems.Add(item),
												VisitFolderChanged = item => removableItems.Add(item),
												VisitSubscriptionChanged = item => removableItems.Add(item),
												VisitTreeItemMoved = item => treeItemMoves.Add(item),
												VisitTaggedItemChanged = item => taggedItems.Add(item),
												VisitPriorityStateChanged = item => stateChanges.Add(item),
												VisitPriorityAddEditSearchTerm = ProcessPriorityAddEdit,
												VisitPriorityRemoveSearchTerm = ProcessPriorityRemove,
											};

									// Full syncs were already reordered by SortByParentSibling, so
									// tree items arrive parent first.
									foreach (VersionedItem item in this._lastSyncResponse.ChangeList.ChangedItems)
									{
										item.Visit(visitor);
									}

									// Collapses add-then-remove pairs, and the removed item's
									// descendants, before any of them touch the tree.
									TreeItemChanged[] normalisedServerChanges = NormaliseServerChangedItems(removableItems);

									// transfer the changes to dedicated lists
									// for tags and states.

									this.ProcessServerChangedRemoveableItems(normalisedServerChanges, this._lastSyncResponse.FullSync);
									// Structure first, then states, moves, tags and priority.
									// Moves need the nodes that the add step creates.
									this.ProcessServerChangedNewsItems(newsItems);
									this.ProcessTreeItemMoves(treeItemMoves);
									this.ProcessTags(taggedItems);
									this.ProcessStateChanges(stateChanges);
								}

								// we want the the next server request to be from the state
								// of the data after processing the returned changes
								this._rootNode.SyncVersion = this._lastSyncResponse.ChangeList.Version;

								// update the version of the journal.
								bool journalUpdatedRequired = this.UpdateStoredChangedList(this._rootNode.SyncVersion);

								/*
								 * This is the key part of the rolling snapshot sync method.
								 * 
								 * An incremental sync is what occurs when changes are made to
								 * the rolling journal by the callback mechanism of the feed eventing
								 * to the journal or the journal was cleared when the SyncRequest
								 * was generated. Each successive sync request generates the changes
								 * items by reading the journal played from the start.
								 * 
								 * THE TREE STRUCTURE MUST BE MANAGED BY THE CLIENT USING THE PARENT / NEXTSIBLING
								 * ITEMS IN EACH ISSUE TO ENSURE THE CORRECT ORDER.
								 * 
								 * TO ENSURE CORRECT NODE MOVEMENT, THE LOGIC MUST SEPARATE ALL ADD, REMOVE AND EDIT
								 * OF ITEMS FROM MOVES.
								 * 
								 * i.e. First it must add the required nodes to their possibly null pointers to
								 * allow the next sync to move them to the correct location according to the
								 * sibling and child pointer operations.
								 * 
								 * The client cannot know the order of the nodes as it is processed as a flat collection.
								 * 
								 */

								if (this._lastSyncResponse.FullSync)
								{
									// this cannot be done above as VersionedItem.VisitRemove sets Id to an empty guid
									// even when the visitor implementation does not exist
									this.RemoveVersionedItemsNotInSyncList();

									// requestingNextFullSync if journalUpdated is true
									// we are not rolling back, so dont double up.

									if (this.AddServerSyncDiffsToJournal() || journalUpdatedRequired)
									{
										// if we can do it now, let the syncro engine decide, otherwise
										// we keep pushing back the sync because there will be work to do for each sync.
										// delayed sync will go straight to the thread pool queue.

										this._syncTrigger.RaiseDelayedSync();
									}
								}
								else
								{
									// don't remove it all, only the sync versions which
									// are greater than or equal to the required sync version. (actually just != -1 because the server meets this enquiry)

									this._rootNode.UpdateSyncVersions();
								}

								// reset
								this._lastSyncResponse = null;
							}
						}
					}
					finally
					{
						// Cleared even when applying throws, so a later Synchronise can start
						// again.
						this._synchronizing = false;
					}
				}
			});

			// Assigned outside the lock callback because an out parameter cannot be captured by
			// the lambda.
			message = returnedMessage;
		}

		/// <summary>
		/// Synchronize the feeds with the server. i.e. transfer the journaled changes up
		/// and starts the process for getting the data back.
		/// </summary>
		/// <param name="executionContext">What sort of thread should be used to do the work</param>
		public Thread Synchronise(ExecutionContext executionContext)
		{
			// Stays null in ThreadPool mode or when a sync is already running; callers must allow
			// for that.
			Thread thread = null;

			Trace.WriteLine("FeedGhost--Queue Sync Work Item");

			switch (executionContext)
			{
			case ExecutionContext.Thread:
				// This check is not under the lock; SynchroniseWithServer checks the flag again.
				if (!this._synchronizing)
				{
					// Starts a foreground thread, which can keep the process alive until the
					// request finishes.
					thread = new Thread(this.SynchroniseWithServer);
					thread.Start();
				}
				break;
			case ExecutionContext.ThreadPool:
				if (!this._synchronizing)
				{
					// The pool thread calls the same method; errors are handled inside it.
					ThreadPool.QueueUserWorkItem(new WaitCallback(this.SynchroniseWithServer));
				}
				break;
			default:
				// Guards against enum values added later.
				throw new NotSupportedException();
			}

			return thread;
		}

		/// <summary>
		/// This method generates a map of all the newsitems as found in the
		/// whole tree.
		/// 
		/// This is to make the mapping onto the tree algorithm more efficient
		/// than having to find items in the tree each time.
		/// 
		/// CALLER MUST BE HOLDING THE LOCK to use it.
		/// </summary>
		public Dictionary<Guid, List<NewsFeedItemNode>> NewsItemsMapFromRoot()
		{
			// One id can map to several nodes, because the same article can appear in more than
			// one place in the tree.
			Dictionary<Guid, List<NewsFeedItemNode>> nodeMap =
					new Dictionary<Guid, List<NewsFeedItemNode>>();

			var visitor = new FeedNodeVisitorDelegate()
								{
									VisitNewsFeedItemNode = item =>
															{
																List<NewsFeedItemNode> nodeList;
																if (!nodeMap.TryGetValue(item.Id, out nodeList))
																{
																	// Creates the list on first sight of an id.
																	nodeList = nodeMap[item.Id] = new List<NewsFeedItemNode>();
																}

																nodeList.Add(item);
																return true;
															}
								};

			// Visits the whole tree; the cost grows with the number of items.
			this._rootNode.Visit(visitor);
			return nodeMap;
		}

		/// <summary>
		/// Clears the changes journals in the application data folder
		/// </summary>
		public static void ClearChangesJournals()
		{
			// Deletes every *.journal file in the roaming application data folder, not only this
			// account's.
			string[] files = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "*.journal");
			foreach (string file in files)
			{
				// A file that is locked or already gone is skipped silently, so the call never
				// fails part way through.
				try
				{
					// remove it all
					File.Delete(file);
				}
				catch (Exception)
				{
				}
			}
		}

		public string Username
		{
			get { return this._settings.Username; }
			set
			{
				// Null is rejected; an empty string is accepted.
				if (value == null)
					throw new ArgumentNullException("value");

				this._settings.Username = value;
			}
		}

		public Guid PasswordHash
		{
			get { return this._settings.PasswordHash; }
			set { this._settings.PasswordHash = value; }
		}

		public void Dispose()
		{
			// Serialises with syncing; Dispose waits for any request currently running.
			lock (this._lockObject)
			{
				// The journal belongs to the root node, so a second Dispose after the root is
				// cleared skips this.
				if (this.JournalingStreamer != null)
				{
					// Deferred items are written before detaching so they are not lost.
					this.WriteDeferredItems();
				}

				if (this._syncTrigger != null)
				{
					this._syncTrigger.Dispose();
					// Cleared so a repeated Dispose does not dispose the trigger twice.
					this._syncTrigger = null;
				}

				if (this._rootNode != null)
				{
					// Removing a new delegate instance works because delegate equality compares
					// target and method.
					this._rootNode.FeedNodeChanged -= new FeedNode.FeedNodeChangedEventHandler(node_FeedNodeChanged);
					this._rootNode = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Collapses the server's tree changes to one per id. The first change for an id is kept; a
		/// later Remove of an id first seen as Add drops that id and every item in the set whose
		/// parent chain leads to it. For example, Add F, Add S (parent F), then Remove F leaves
		/// nothing. Other repeats are ignored, so a later edit does not replace an earlier one.
		/// </summary>
		private TreeItemChanged[] NormaliseServerChangedItems(List<TreeItemChanged> items)
		{
			Dictionary<Guid, TreeItemChanged> nodesMap = new Dictionary<Guid, TreeItemChanged>();
			foreach (TreeItemChanged tic in items)
			{
				TreeItemChanged existing;
				if (nodesMap.TryGetValue(tic.Id, out existing))
				{
					switch (existing.ChangeType)
					{
					case ChangeType.Added:
						if (tic.ChangeType == ChangeType.Removed)
						{
							// Works through the removed item and its descendants without
							// recursion.
							Stack<TreeItemChanged> waitingowrkList = new Stack<TreeItemChanged>();
							waitingowrkList.Push(tic);

							do
							{
								var toRemove = waitingowrkList.Pop();
								nodesMap.Remove(toRemove.Id);

								var childList = new List<TreeItemChanged>();
								foreach (var item in nodesMap)
								{
									// Finds children by ParentNode within the change set only;
									// children not in the set are not affected here.
									if (item.Value.ParentNode == toRemove.Id)
									{
										childList.Add(item.Value);
									}
								}

								foreach (var child in childList)
								{
									waitingowrkList.Push(child);
									// Removed from the map now so the next scan does not match the
									// child again.
									nodesMap.Remove(child.Id);
								}

								// Stops once no descendants are left to examine.
								if (waitingowrkList.Count <= 0)
									break;

							} while (nodesMap.Count > 0);
						}
						break;
					} // switch (existing.ChangeType)
				}
				else
				{
					// not found
					nodesMap[tic.Id] = tic;
				}
			} // foreach

			// return the new collection
			{
				// Dictionary order is not guaranteed, so incremental changes may lose the order
				// they arrived in.
				var normalisedList = new List<TreeItemChanged>();
				foreach (var item in nodesMap.Values)
					normalisedList.Add(item);
				return normalisedList.ToArray();
			}
		}

		/// <summary>
		/// Applies the shared subscription fields, then the V2 settings. The integer codes map 1 to
		/// High, 2 to Medium, 3 to Low, and anything else to Auto.
		/// </summary>
		private void SyncSubscriptionItemV2(NodeMap nodeMap, SubscriptionChangedV2 changedItem)
		{
			var sn = SyncSubscriptionItem(nodeMap, changedItem);
			if (sn != null)
			{
				switch (changedItem.UserPrioritySetting)
				{
				case 1:
					sn.UserPrioritySetting = Priority.High;
					break;
				case 2:
					sn.UserPrioritySetting = Priority.Medium;
					break;
				case 3:
					sn.UserPrioritySetting = Priority.Low;
					break;
				case 0:
					sn.UserPrioritySetting = Priority.Auto;
					break;
				default:
					sn.UserPrioritySetting = Priority.Auto;
					break;
				}

				// 0 maps to AutoDetect, 1 to ArticleOnly, 2 to WebsiteVersion; unknown values fall
				// back to AutoDetect.
				switch (changedItem.ContentDisplayStyle)
				{
				case 0:
					sn.ContentDisplayStyle = ContentDisplayStyle.AutoDetect;
					break;
				case 1:
					sn.ContentDisplayStyle = ContentDisplayStyle.ArticleOnly;
					break;
				case 2:
					sn.ContentDisplayStyle = ContentDisplayStyle.WebsiteVersion;
					break;
				default:
					sn.ContentDisplayStyle = ContentDisplayStyle.AutoDetect;
					break;
				}

				// A null expression leaves the existing filter unchanged.
				if (changedItem.IncludeFilterExpression != null)
				{
					sn.FilterExpression = changedItem.IncludeFilterExpression;
				}

				if (changedItem.FilterStyle != null)
				{
					// 0 means Include and 1 means Exclude; any other value leaves the style
					// unchanged.
					switch (changedItem.FilterStyle.Value)
					{
					case 0:
						sn.FilterStyle = FilterStyle.Include;
						return;
					case 1:
						sn.FilterStyle = FilterStyle.Exclude;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds, updates or removes the subscription and returns it, or null when removed. The map
		/// is kept current so later changes in the same batch find nodes added earlier.
		/// </summary>
		private SubscriptionNode SyncSubscriptionItem(NodeMap nodeMap, SubscriptionChanged changedItem)
		{
			SubscriptionNode subscriptionNode;
			nodeMap.Subscriptions.TryGetValue(changedItem.Id, out subscriptionNode);
			if (subscriptionNode == null && changedItem.ChangeType == ChangeType.Removed)
			{
				// A remove for a subscription that is not present asserts in debug builds and is
				// ignored.
				Debug.Assert(false); // This can happen when an edit and remove are the last two operations
				return null;
			}

			bool insert = false;
			if (subscriptionNode != null)
			{
				// Detaches the node when it is removed or its parent changes; it is re-added under
				// the new parent below.
				if (changedItem.ChangeType == ChangeType.Removed || subscriptionNode.Parent.Id != changedItem.ParentNode)
				{
					((FolderNode)subscriptionNode.Parent).Children.Remove(subscriptionNode);
					insert = true;
				}
			}

			if (changedItem.ChangeType == ChangeType.Removed)
			{
				return null; // item to remove is removed...
			}

			// New subscriptions take the server's id, as folders and tagged items do, so later
			// changes for that id find them.
			if (subscriptionNode == null)
			{
				subscriptionNode = new SubscriptionNode() { Id = changedItem.Id };
				insert = true;
			}

			subscriptionNode.XmlLink = changedItem.XmlLink;
			subscriptionNode.Description = changedItem.Description;
			// Nodes that came from the server count as shared, so later local edits are journaled.
			subscriptionNode.Shared = true;
			subscriptionNode.WebSiteLink = changedItem.WebSiteLink;
			subscriptionNode.Title = changedItem.Title;
			subscriptionNode.SyncVersion = changedItem.VersionUpdated;

			if (insert)
			{
				FolderNode parentNode;
				// Falls back to the root when the parent is not in the tree, so the item is never
				// left without a parent.
				if (!nodeMap.Folders.TryGetValue(changedItem.ParentNode, out parentNode))
				{
					parentNode = this._rootNode;
				}

				// Inserted before the named next sibling; where an empty or unknown sibling lands
				// depends on Children.Add.
				parentNode.Children.Add(subscriptionNode, changedItem.NextSibling);
				nodeMap.Subscriptions[subscriptionNode.Id] = subscriptionNode;
			}

			return subscriptionNode;
		}

		/// <summary>
		/// Adds, updates or removes a folder and keeps nodeMap keyed by server id. A new folder
		/// first reuses a same-titled folder under the same parent before a new one is created, so
		/// duplicates are not made.
		/// </summary>
		private void SyncFolderItem(NodeMap nodeMap, FolderChanged changedItem)
		{
			FolderNode folder;
			nodeMap.Folders.TryGetValue(changedItem.Id, out folder);
			if (folder == null && changedItem.ChangeType == ChangeType.Removed)
			{
				// A remove for a folder that is not present asserts in debug builds and is
				// ignored.
				Debug.Assert(false); // This can happen when an edit and remove are the last two operations
				return;
			}

			// The root has no parent and is never removed here.
			if (folder != null && folder.Parent != null)
			{
				if (changedItem.ChangeType == ChangeType.Removed || folder.Parent.Id != changedItem.ParentNode)
				{
					((FolderNode)folder.Parent).Children.Remove(folder);
				}
			}

			if (changedItem.ChangeType == ChangeType.Removed)
				return; // item already removed...

			if (folder == null)
			{
				// A folder with an empty parent id is the root itself.
				if (changedItem.ParentNode == Guid.Empty)
				{
					folder = this._rootNode;
				}
				else
				{
					FolderNode parent;
					if (nodeMap.Folders.TryGetValue(changedItem.ParentNode, out parent))
					{
						// Matches by title only, so two local folders with the same title resolve
						// to the first.
						foreach (var item in parent.Children)
						{
							var itemFolder = item as FolderNode;
							if (itemFolder != null && itemFolder.Title == changedItem.Title)
							{
								folder = itemFolder;
								break;
							}
						}
					}
					if (folder == null)
					{
						folder = new FolderNode();
					}
				}
			}

			folder.Shared = true;
			folder.Title = changedItem.Title;
			// The map is re-keyed before the id changes so later lookups by the server id find
			// this folder.
			if (folder.Id != changedItem.Id)
			{
				nodeMap.Folders.Remove(folder.Id);
				nodeMap.Folders.Add(changedItem.Id, folder);
			}
			folder.Id = changedItem.Id;
			folder.SyncVersion = changedItem.VersionUpdated;

			// if the parent is not in the map, use the root node..

			if (changedItem.ParentNode != Guid.Empty)
			{
				FolderNode parent;
				if (!nodeMap.Folders.TryGetValue(changedItem.ParentNode, out parent))
				{
					parent = this._rootNode;
				}

				// Attached only when the parent differs; an edit whose parent is unchanged keeps
				// its current position.
				if (folder.Parent != parent)
				{
					parent.Children.Add(folder, changedItem.NextSibling);
					nodeMap.Folders[folder.Id] = folder;
				}
			}
		}

		/// <summary>
		/// Handle the attempt to sync priority state.
		/// </summary>
		/// <param name="stateChanges">Changes that have been adjudicated by the server</param>
		private void ProcessStateChanges(List<PriorityStateChanged> stateChanges)
		{
			// Only priority fields sent by the server are copied; missing subscriptions are
			// skipped.
			var nodeMap = new NodeMap(this._rootNode, IncludeNodeType.Subscriptions);
			foreach (var item in stateChanges)
			{
				SubscriptionNode sn;
				if (nodeMap.Subscriptions.TryGetValue(item.Id, out sn))
				{
					// only copy if present

					if (item.ArticlesPublished != null)
					{
						sn.ArticlesPublishedCount = item.ArticlesPublished.Value;
					}

					if (item.AccumulatedPointsServer != null)
					{
						sn.AccumulatedPointsServer = item.AccumulatedPointsServer.Value;
					}
				}
			}
		}

		/// <summary>
		/// Handle the folder/subscription changes
		/// </summary>
		/// <param name="items">Items that have been adjudicated by the server</param>
		private void ProcessServerChangedRemoveableItems(TreeItemChanged[] items, bool fullSync)
		{
			// Returns early so no node map is built for an empty set.
			if (items.Length == 0)
				return;

			var nodeMap = new NodeMap(this._rootNode, IncludeNodeType.Folders | IncludeNodeType.Subscriptions);

			// if the set is complete from the server, we can sort based on the NextSibling and ParentId items
			// to ensure that the items are built in the correct order,
			// for incremental changes, the sort order **should** be the same as the way we wrote the changes
			// to the journal.

			TreeItemChanged[] sortedItems = fullSync ? SortChangedItems(items) : items;

			var visitor = new ChangedItemVisitorDelegate()
			{
				// we expect events in the below order.
				VisitFolderChanged = item => SyncFolderItem(nodeMap, item),
				VisitSubscriptionChanged = item => SyncSubscriptionItem(nodeMap, item),
				VisitSubscriptionChangedV2 = item => SyncSubscriptionItemV2(nodeMap, item),
			};

			foreach (TreeItemChanged item in sortedItems)
			{
				item.Visit(visitor);
			}
		}

		/// <summary>
		/// Folders are looked up before subscriptions; null if the id is in neither.
		/// </summary>
		private FeedNode GetTreeNodeFromMap(NodeMap nodeMap, Guid id)
		{
			FolderNode folder;
			if (nodeMap.Folders.TryGetValue(id, out folder))
				return folder;

			SubscriptionNode subscription;
			if (nodeMap.Subscriptions.TryGetValue(id, out subscription))
				return subscription;

			return null;
		}

		/// <summary>
		/// Copies every detail field and overwrites what is there. The read state changes only when
		/// the server value converts.
		/// </summary>
		private static void CopyTagChangeDetailsToTaggedItem(TaggedItemChanged.TaggedItemDetails item, TaggedItem taggedItem)
		{
			taggedItem.Title = item.Title;
			taggedItem.Description = item.Description;
			taggedItem.Category = item.Category;
			taggedItem.Link = item.ArticleWebsiteLink;
			taggedItem.SubscriptionTitle = item.SubscriptionTitle;
			taggedItem.SubscriptionWebsiteLink = item.SubscriptionWebsiteLink;
			taggedItem.PublicationDate = item.PublicationDate;
			taggedItem.Comment = item.Comment;
			taggedItem.CommunityPostId = item.CommunityPostId;

			ReadState converted;
			if (TrySyncStateToNewsState(item.ReadState, out converted))
			{
				taggedItem.UserReadState = converted;
			}
		}

		/// <summary>
		/// Process changed items in the tag hierarchy
		/// </summary>
		/// <param name="taggedItemChanges">List of changes</param>
		private void ProcessTags(List<TaggedItemChanged> taggedItemChanges)
		{
			// Applies the server tag changes; anything that refers to an unknown item is ignored.
			TaggedItemManager tagManager = this._rootNode.TaggedItems;

			var visitor = new ChangedItemVisitorDelegate()
				{
					VisitTagAdded = item =>
					{
						// Adding a tag is idempotent; an existing tag keeps its old version.
						if (!tagManager.Tags.Contains(item.TagName))
						{
							tagManager.Tags.Add(new TagInfo(item.TagName, item.VersionUpdated));
						}
					},
					VisitTagRemoved = item =>
					{
						if (tagManager.Tags.Contains(item.TagName))
						{
							tagManager.Tags.Remove(item.TagName);
						}
					},

					VisitTaggedItemAdded = item =>
					{
						var existing = tagManager.Find(item.Id);
						// An add for an item that already exists is ignored, leaving its details
						// unchanged.
						if (existing == null)
						{
							var taggedItem = new TaggedItem() { Id = item.Id };
							CopyTagChangeDetailsToTaggedItem(item, taggedItem);
							tagManager.AddTaggedItem(taggedItem);
						}
					},

					VisitTaggedItemPosted = item =>
					{
						var existing = tagManager.Find(item.Id);
						if (existing != null)
						{
							existing.CommunityPostId = item.BlogEntryId;
						}
					},

					VisitTaggedItemEdited = item =>
					{
						var existing = tagManager.Find(item.Id);
						if (existing != null)
						{
							CopyTagChangeDetailsToTaggedItem(item, existing);
						}
					},

					VisitTaggedItemRemoved = item =>
					{
						var existing = tagManager.Find(item.Id);
						if (existing != null)
						{
							tagManager.RemovedTaggedItem(existing);
						}
					},

					VisitTaggedItemTagAdded = item =>
					{
						var existing = tagManager.Find(item.Id);
						if (existing != null)
						{
							// Tags already present are not added twice.
							foreach (var tag in item.TagNames)
							{
								if (!existing.Tags.Contains(tag))
								{
									existing.Tags.Add(tag);
								}
							}
						}
					},

					VisitTaggedItemTagRemoved = item =>
					{
						var existing = tagManager.Find(item.Id);
						if (existing != null)
						{
							foreach (var tag in item.TagNames)
							{
								existing.Tags.Remove(tag);
							}
						}
					}
				};

			foreach (TaggedItemChanged item in taggedItemChanges)
			{
				item.Visit(visitor);
			}
		}

		/// <summary>
		/// Handle the items that have been moved in the tree by transfering
		/// the new parent / nextSibling data ot the local tree.
		/// </summary>
		/// <param name="treeItemMoves">The items to adjust</param>
		private void ProcessTreeItemMoves(List<TreeItemMoved> treeItemMoves)
		{
			// Moves happen after adds, so the map includes nodes created in this batch.
			var nodeMap = new NodeMap(this._rootNode, IncludeNodeType.Folders | IncludeNodeType.Subscriptions);
			foreach (TreeItemMoved treeItemMove in treeItemMoves)
			{
				FeedNode movingNode = this.GetTreeNodeFromMap(nodeMap, treeItemMove.Id);
				if (movingNode != null)
				{
					FolderNode parentFolder;
					// A move to a parent that is not a known folder is skipped.
					if (nodeMap.Folders.TryGetValue(treeItemMove.NewParentNode, out parentFolder))
					{
						FolderNode destinationFolder = parentFolder;

						// find the old nextsibling of the node being moved
						// it will have moved with it, but need to move it alongside it.
						// find the actual next sibling node referenced by the new next sibling id.
						// the move the moving node behind it.

						FeedNode nodeBeforeTarget = null;
						// An empty next sibling means "move to the end", so the target comes after
						// the current last child.
						if (treeItemMove.NewNextSibling == Guid.Empty)
						{
							if (destinationFolder.Children.Count > 0)
							{
								nodeBeforeTarget = destinationFolder.Children[destinationFolder.Children.Count - 1];
								// The node is already last and nothing changes.
								if (nodeBeforeTarget == movingNode) // where we found it was no different, its in the same place.
									continue;
							}
						}
						else
						{
							FeedNode newNextSibling = GetTreeNodeFromMap(nodeMap, treeItemMove.NewNextSibling);
							if (newNextSibling != null)
							{
								int index = destinationFolder.Children.IndexOf(newNextSibling);
								// When the new next sibling is first, or not in the folder,
								// nodeBeforeTarget stays null.
								if (index > 0)
								{
									nodeBeforeTarget = destinationFolder.Children[index - 1];
								}
							}
						}

						// Places the moving node after nodeBeforeTarget; null is passed on to
						// MoveIntoThisFolder as given.
						destinationFolder.MoveIntoThisFolder(movingNode, nodeBeforeTarget);
					}
				}
			}
		}

		/// <summary>
		/// Update newsitems according to the last sync changes list
		/// returned from the server
		/// </summary>
		/// <param name="newsItems">changes to the newsitems</param>
		private void ProcessServerChangedNewsItems(List<NewsItemChanged.StateChanged> newsItems)
		{
			// The map is built once, so each change is an id lookup instead of a tree search.
			var nodeMap = this.NewsItemsMapFromRoot();

			// for each item to update, find the corresponding 
			// items and update them accordingly
			foreach (var item in newsItems)
			{
				ReadState convertedState;
				if (TrySyncStateToNewsState(item.NewReadState, out convertedState))
				{
					// Updated even when no node exists, so the state is not journaled back to the
					// server.
					this._cachedStates[item.Id] = convertedState;

					List<NewsFeedItemNode> nodeList;
					if (nodeMap.TryGetValue(item.Id, out nodeList))
					{
						foreach (var newsFeedItemNode in nodeList)
						{
							newsFeedItemNode.SyncVersion = item.VersionUpdated;
							newsFeedItemNode.UserReadState = convertedState;
							newsFeedItemNode.IsUserDeleted = item.IsDeleted;
						}
					}
					else
					{
						// there are two possible conditions here.

						// 1. the item was requested for removal by the user (which is now confirmed by the change item)
						// 2. or the item state is 'pending' and as yet has not been added to the news items collection.

						this._rootNode.OrphanedNewsItemStates[item.Id] = new RootNode.NewsItemUserState(convertedState, item.IsDeleted);
					}
				}
			}

		}

		private Dictionary<Guid, NewsFeedItemNode> GetMappedNewsItemsFromRootNode()
		{
			Dictionary<Guid, NewsFeedItemNode> newsItemsMap = new Dictionary<Guid, NewsFeedItemNode>();

			var visitor = new FeedNodeVisitorDelegate()
			{
				VisitNewsFeedItemNode = item =>
				{
					newsItemsMap[item.Id] = item;
					return true;
				}
			};

			this._rootNode.Visit(visitor);
			return newsItemsMap;
		}

		/// <summary>
		/// Event handler called when a sync call is due.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _syncTrigger_Sync(object sender, ServerSyncTriggerPolicy.SyncEventArgs e)
		{
			// TryLock may skip the body entirely when the lock is busy, which drops that trigger.
			TryLock.Lock(this._lockObject, delegate
			{
				// write all the changes directly now
				// unless the journal is empty or this is not a normal sync.
				// If this is the case just go straight to the queued service sync.
				if (this.JournalingStreamer.Stream.Length > 0 && e.SyncType == SyncType.AppGeneral)
				{
					// Called while the lock is held; Monitor is re-entrant, so
					// SynchroniseWithServer's lock does not deadlock.
					this.SynchroniseWithServer(this);

					string message;
					this.ProcessSyncChanges(out message);
				}
				else
				{
					this.Synchronise(ExecutionContext.ThreadPool);
				}
			});
		}

		/// <summary>
		/// generates the list of changes as it is now, including the state 
		/// of the priority information and state values for the local priority system
		/// </summary>
		/// <param name="changeList"></param>
		private Dictionary<Guid, int> GenerateChangesList(ChangeList changeList)
		{
			var subLocalPoints = new Dictionary<Guid, int>();

			lock (this._lockObject)
			{
				// Measures the length first so that only what existed now is read.
				this.JournalingStreamer.Stream.Seek(0, SeekOrigin.End);
				long length = this.JournalingStreamer.Stream.Position;

				this.JournalingStreamer.Stream.Seek(0, SeekOrigin.Begin);
				var sr = new StreamingReader(this.JournalingStreamer.Stream);
				try
				{
					// filter out duplicate events for priority and
					// news state, in favour of the latest one

					var stateChanges = new Dictionary<Guid, PriorityStateChanged>();
					var newsStates = new Dictionary<Guid, NewsItemChanged>();

					// Reads until the measured end, so an item written at the same moment cannot
					// make the loop overrun.
					while (this.JournalingStreamer.Stream.Position != length)
					{
						VersionedItem changedItem = sr.Read<VersionedItem>();
						var psc = changedItem as PriorityStateChanged;
						var nis = changedItem as NewsItemChanged.StateChanged;
						if (psc != null)
						{
							stateChanges[psc.Id] = psc;
						}
						else if (nis != null)
						{
							newsStates[changedItem.Id] = nis;
						}
						else
						{
							changeList.ChangedItems.Add(changedItem);
						}
					}

					// add them to the list being sent

					foreach (var state in stateChanges.Values)
					{
						// Only subscriptions that sent local points are returned, and so settled
						// later.
						if (state.AccumulatedPointsLocal != null)
						{
							subLocalPoints[state.Id] = state.AccumulatedPointsLocal.Value;
						}
						changeList.ChangedItems.Add(state);
					}

					foreach (var ns in newsStates.Values)
					{
						changeList.ChangedItems.Add(ns);
					}
				}
				catch (Exception)
				{
					// Journal needs clearing - seek/read failed to end of stream - invalid file content.
					JournalingStreamer.Clear();
					this._cachedStates.Clear();

					changeList.ChangedItems.Clear();
					// Version -1 tells the server this request starts from scratch.
					changeList.Version = -1;
					subLocalPoints.Clear();
				}
			}

			return subLocalPoints;
		}

		/// <summary>
		/// for diagnostics - log out all the items to be sent to the server
		/// </summary>
		/// <param name="changeList"></param>
		private void LogItemsToSend(ChangeList changeList)
		{
			if (this.LoggingEnabled)
			{
				foreach (VersionedItem item in changeList.ChangedItems)
				{
					Log.WriteLine("Sync: Sending: {0}", item);
				}
			}
		}

		/// <summary>
		/// Appends a timestamp on every read, so each request URL is unique; the server location
		/// must end with a slash for the join to be correct.
		/// </summary>
		private Uri RequestPage
		{
			get
			{
				// Current format of string is:
				// http://serverdomain/ClientRequests/Syncro/sync.aspx?u=userid&t=timestamp&v=build

				var uriFormat = string.Format("ClientRequests/Syncro/sync.aspx?u={0}&t={1}&v={2}", this._rootNode.Id, DateTime.Now.ToFileTimeUtc(), Assembly.GetExecutingAssembly().GetName().Version.Build);
				var fullUrl = this._settings.ServerLocation.AbsoluteUri + uriFormat;

				return new Uri(fullUrl);
			}
		}

		/// <summary>
		/// Call the server to exchange the required changes and start the medium
		/// to get the changelist back from teh server.
		/// </summary>
		/// <param name="o">Required because this method is a ParameterizedThreadStart signature.</param>
		private void SynchroniseWithServer(object o)
		{
			// A quick check without the lock. A second caller that passes it waits on the lock,
			// and the flag is checked again inside it.
			if (this._synchronizing)
				return;

			const string HttpRequestContentType = "binary/octet-stream";

			lock (this._lockObject)
			{
				// After Dispose the root node, and so the journal, is gone; a sync that ran while
				// this caller waited has set the flag.
				if (this.JournalingStreamer == null || this._synchronizing)
					return;

				// Cleared only by ProcessSyncChanges, so a response must be processed before
				// another sync can start.
				this._synchronizing = true;

				var sr = new SyncRequest();
				sr.Username = this._settings.Username;
				sr.PasswordHash = this._settings.PasswordHash;
				sr.ChangeList = new ChangeList();
				sr.ChangeList.Version = this._rootNode.SyncVersion;

				try
				{
					using (var appNetContext = AppNetOps.StartInstanceContext(AppNetOps.Priority.Low))
					{
						// Delay the start of the thread if there are more than a certain number already running.
						appNetContext.SpinWaitUntilAllowed();

						var webRequest = WebRequest.Create(this.RequestPage);
						webRequest.Credentials = CredentialCache.DefaultCredentials;

						var webRequestHttp = webRequest as HttpWebRequest;
						if (webRequestHttp != null)
						{
							webRequestHttp.UserAgent = "FeedGhost/" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
						}

						webRequest.Method = "POST";
						webRequest.ContentType = HttpRequestContentType;

						// generate the changelist
						// this impacts the point stats that we send so assign it to our stored value
						this._subsLocalPointsSent = this.GenerateChangesList(sr.ChangeList);

						var ms = new MemoryStream();
						var sw = new StreamingWriter(ms, SyncroIdentityPolicy.Instance);
						sw.Write(sr);

						var bytes = ms.ToArray();
						// ContentLength must be set before GetRequestStream.
						webRequest.ContentLength = bytes.Length;

						Trace.WriteLine(string.Format("FG_SYNC Ver:{0}, sending {1} changes items ({2} bytes)", sr.ChangeList.Version, sr.ChangeList.ChangedItems.Count, bytes.Length));
						this.LogItemsToSend(sr.ChangeList);

						using (var requestStream = webRequest.GetRequestStream())
						{
							requestStream.Write(bytes, 0, bytes.Length);
							requestStream.Close();
						}

						using (var webResponse = webRequest.GetResponse())
						{
							using (var responseStream = webResponse.GetResponseStream())
							{
								var strreader = new StreamingReader(responseStream, SyncroIdentityPolicy.Instance);
								this._lastSyncResponse = strreader.Read<SyncResponse>();
								this._lastErrorMessage = this._lastSyncResponse.ErrorMessage;

								// dump incoming changes to the Trace
								if (String.IsNullOrEmpty(this._lastErrorMessage))
								{
									if (this._lastSyncResponse.FullSync)
									{
										// Parents are placed before children before the tree is
										// changed.
										SortByParentSibling(this._lastSyncResponse);
									}
									Trace.WriteLine(String.Format("FG_SYNC received Ver:{0}, {1} changes items {2}", this._lastSyncResponse.ChangeList.Version, this._lastSyncResponse.ChangeList.ChangedItems.Count,
										this._lastSyncResponse.FullSync ? "*FULL SYNC*" : String.Empty));
								}
								else
								{
									// An error response leaves nothing to apply.
									this._lastSyncResponse = null;
									Trace.WriteLine(String.Format("FG_SYNC received server generate error {0}", this._lastErrorMessage));
								}
							}
						}

						// Remove the newsitems/subscriptions from the update journal
						// the local operations now known to have been completed

						// DO NOT DO THIS IF THERE WAS AN ERROR.

						if (String.IsNullOrEmpty(this._lastErrorMessage) && String.IsNullOrEmpty(this._lastSyncResponse.ErrorMessage))
						{
							// Journal items written later than the request was built would be lost
							// here, but the lock keeps that from happening during the request.
							this.JournalingStreamer.Clear();
							this._cachedStates.Clear();
						}
					} // appNetContext
				}
				catch (Exception ex)
				{
					// ProcessSyncChanges shows this as the message and leaves the journal in place
					// for the retry.
					this._lastErrorMessage = String.Format("Synchronisation check failed:\r\n{0}", ex.Message);
					// try again in a bit
					this._syncTrigger.RaiseDelayedSync();
				}
			} // lock

			// Runs outside the lock whether or not the request succeeded.
			this._syncTrigger.ServerSyncRequested();
		}

		/// <summary>
		/// process each event and convert it into a local changes item list for journaling
		/// and sync
		/// </summary>
		/// <param name="e"></param>
		/// <returns>List of items to write to the journal</returns>
		private List<VersionedItem> ConvertToSyncObjects(FeedNode.FeedNodeChangedEventArgs e)
		{
			// Stays null for event kinds with no visitor entry; ProcessEvents then calls .Count on
			// it.
			List<VersionedItem> itemsToWrite = null;

			var visitor = new FeedNode.EventArgsDelegateVisitor()
				{
					VisitDeleted = deleted => itemsToWrite = this.ConvertToSyncObjects(e.EventType, e.ExtraInformation, false, false, deleted.FeedNodes),
					VisitDirtied = dirtied => itemsToWrite = this.ConvertToSyncObjects(e.EventType, e.ExtraInformation, false, false, dirtied.FeedNodes),
					VisitInserted = inserted => itemsToWrite = this.ConvertToSyncObjects(e.EventType, e.ExtraInformation, true, false, inserted.FeedNodes),
					VisitMoved = moved => itemsToWrite = this.HandleMoveOperation(moved),
					VisitSharableStateChanged = ea =>
					{
						itemsToWrite = new List<VersionedItem>();
						// generate an insert event for items that are newly shared
						// and generate a delete event for items that are are not now shared
						foreach (var node in ea.FeedNodes)
						{
							if (node.Shared)
							{
								// Sharing changes are journaled regardless of the sharing filter,
								// since the state change is itself the news.
								itemsToWrite.AddRange(this.ConvertToSyncObjects(FeedNode.EventType.Inserted, e.ExtraInformation, false, true, node));
							}
							else
							{
								itemsToWrite.AddRange(this.ConvertToSyncObjects(FeedNode.EventType.Deleted, e.ExtraInformation, false, true, node));
							}
						}

					},
				};

			e.Visit(visitor);

			return itemsToWrite;
		}

		/// <summary>
		/// Generate a TreeItemMove notficication for the move event
		/// </summary>
		/// <param name="e">Event containing the user move information</param>
		/// <returns>List of items to write to the journal</returns>
		private List<VersionedItem> HandleMoveOperation(FeedNode.FeedMovedEventArgs e)
		{
			// Only shared nodes produce moves; others return an empty list.
			var shared = e.FeedToMove as SharableNode;

			var itemsToWrite = new List<VersionedItem>();
			if (shared != null && shared.Shared)
			{
				FolderNode destinationFolder = e.DestinationFolder;

				var tim = new TreeItemMoved();

				int index = destinationFolder.Children.IndexOf(e.FeedToMove);
				tim.VersionUpdated = this._rootNode.SyncVersion;
				tim.Id = e.FeedToMove.Id;
				tim.NewParentNode = destinationFolder.Id;
				// A node that is last in its folder gets an empty next sibling, meaning "at the
				// end".
				tim.NewNextSibling = index == destinationFolder.Children.Count - 1 ? Guid.Empty : destinationFolder.Children[index + 1].Id;
				itemsToWrite.Add(tim);
			}

			return itemsToWrite;
		}

		/// <summary>
		/// Journals a news item's read state when it differs from the cache or the item is deleted,
		/// and a NoLongerInFeed item when the article has left its feed.
		/// </summary>
		private void GenStateChanged(NewsFeedItemNode newsItem, bool ignoreShareState, List<VersionedItem> itemsToWrite)
		{
			if (ignoreShareState || newsItem.IsShared) // do not export priority information for not shared tree items
			{
				ReadState cachedState;
				// A deleted item is always rewritten, even when its read state matches the cache.
				if (!this._cachedStates.TryGetValue(newsItem.Id, out cachedState) || cachedState != newsItem.UserReadState || newsItem.IsUserDeleted)
				{
					NewsItemChanged.State state;
					if (this.TryConvertToSyncroState(newsItem, out state))
					{
						this._cachedStates[newsItem.Id] = newsItem.UserReadState;
						var statechange = new NewsItemChanged.StateChanged(newsItem.Id, state, newsItem.IsUserDeleted, this._rootNode.SyncVersion);
						itemsToWrite.Add(statechange);
					}
				}

				if (!newsItem.IsActiveOnFeed)
				{
					itemsToWrite.Add(new NewsItemChanged.NoLongerInFeed(newsItem.Id, this._rootNode.SyncVersion));
				}
			}
		}

		/// <summary>
		/// True only when every bit of the mask is set.
		/// </summary>
		private bool BitSet(SubscriptionNode.PriorityFieldChanged value, SubscriptionNode.PriorityFieldChanged bit)
		{
			return (value & bit) == bit;
		}

		/// <summary>
		/// Fields not flagged stay null, so the server and GenerateChangesList treat them as "not
		/// sent".
		/// </summary>
		private void GenPriorityInfoChanged(SubscriptionNode item, SubscriptionNode.PriorityFieldChanged fieldChanged, List<VersionedItem> itemsToWrite)
		{
			var psc = new PriorityStateChanged();
			psc.Id = item.Id;
			psc.VersionUpdated = this._rootNode.SyncVersion;

			if (BitSet(fieldChanged, SubscriptionNode.PriorityFieldChanged.AccumulatedPointsLocal))
			{
				psc.AccumulatedPointsLocal = item.AccumulatedPointsLocal;
			}

			if (BitSet(fieldChanged, SubscriptionNode.PriorityFieldChanged.AccumulatedPointsServer))
			{
				psc.AccumulatedPointsServer = item.AccumulatedPointsServer;
			}

			if (BitSet(fieldChanged, SubscriptionNode.PriorityFieldChanged.ArticlesPublishedCount))
			{
				psc.ArticlesPublished = item.ArticlesPublishedCount;
			}

			itemsToWrite.Add(psc);
		}

		private void GenSubscriptionNodeChanged(SubscriptionNode item, FeedNode.EventType eventType, bool ignoreShareState, List<VersionedItem> itemsToWrite)
		{
			if (ignoreShareState || item.Shared) // do not export information for not shared tree items
			{
				var tiv2 = new SubscriptionChangedV2();
				// A move event cannot be converted and writes nothing.
				if (TryConvertToSyncroState(eventType, out tiv2.ChangeType))
				{
					tiv2.Id = item.Id;
					tiv2.Title = item.Title;
					tiv2.Description = item.Description;
					tiv2.ParentNode = item.Parent == null ? Guid.Empty : item.Parent.Id;
					tiv2.WebSiteLink = item.WebSiteLink;
					// Refers only to the next shared sibling, so non-shared nodes in between are
					// invisible to the server.
					tiv2.NextSibling = item.NextSharableSiblingNode == null ? Guid.Empty : item.NextSharableSiblingNode.Id;
					tiv2.XmlLink = item.XmlLink;
					tiv2.VersionUpdated = this._rootNode.SyncVersion;
					tiv2.UserPrioritySetting = (int)item.UserPrioritySetting;
					tiv2.ContentDisplayStyle = (int)item.ContentDisplayStyle;
					tiv2.IncludeFilterExpression = item.FilterExpression;
					// Enum values are sent as integers; they must match the codes
					// SyncSubscriptionItemV2 reads.
					tiv2.FilterStyle = (int)item.FilterStyle;

					itemsToWrite.Add(tiv2);
				}
			}
		}

		private void GenTaggedItemChanged(TaggedItem taggedItem, FeedNode.EventType eventType, object extraInfo, List<VersionedItem> itemsToWrite)
		{
			var addedTags = new List<string>();
			TaggedItemChanged.TaggedItemDetails taggedItemDetails = null;

			switch (eventType)
			{
			case FeedNode.EventType.Dirtied:
				{
					var tagsAdded = extraInfo as TaggedItem.TagsAdded;
					var tagsRemoved = extraInfo as TaggedItem.TagsRemoved;

					if (tagsAdded != null)
					{
						// Tag add and remove events write only the tag delta, not the item
						// details.
						itemsToWrite.Add(new TaggedItemChanged.TaggedItemTagsAdded(taggedItem.Id, this._rootNode.SyncVersion, tagsAdded.TagNames));
					}
					else if (tagsRemoved != null)
					{
						itemsToWrite.Add(new TaggedItemChanged.TaggedItemTagsRemoved(taggedItem.Id, this._rootNode.SyncVersion, tagsRemoved.TagNames));
					}
					else
					{
						taggedItemDetails = new TaggedItemChanged.TaggedItemEdited();
					}
				}
				break;

			case FeedNode.EventType.Deleted:
				{
					var markedDeleteItem = new TaggedItemChanged.TaggedItemRemoved(taggedItem.Id) { VersionUpdated = this._rootNode.SyncVersion };
					itemsToWrite.Add(markedDeleteItem);
				}
				break;

			case FeedNode.EventType.Inserted:
				{
					taggedItemDetails = new TaggedItemChanged.TaggedItemAdded();
					foreach (var tag in taggedItem.Tags)
					{
						addedTags.Add(tag);
					}
				}
				break;
			}

			if (taggedItemDetails != null)
			{
				taggedItemDetails.Id = taggedItem.Id;
				taggedItemDetails.Title = taggedItem.Title;
				taggedItemDetails.Description = taggedItem.Description;
				taggedItemDetails.Category = taggedItem.Category;
				taggedItemDetails.SubscriptionTitle = taggedItem.SubscriptionTitle;
				taggedItemDetails.SubscriptionWebsiteLink = taggedItem.SubscriptionWebsiteLink;
				taggedItemDetails.PublicationDate = taggedItem.PublicationDate;
				taggedItemDetails.VersionUpdated = this._rootNode.SyncVersion;
				taggedItemDetails.ArticleWebsiteLink = taggedItem.Link;
				// This repeats the assignment two lines above.
				taggedItemDetails.VersionUpdated = this._rootNode.SyncVersion;
				taggedItemDetails.Comment = taggedItem.Comment;

				NewsItemChanged.State state;
				if (this.TryConvertToSyncroState(taggedItem, out state))
				{
					taggedItemDetails.ReadState = state;
				}

				itemsToWrite.Add(taggedItemDetails);
			}

			// when adding new items, add the tags too.
			if (addedTags.Count > 0)
			{
				// Only reached for inserts that have tags, when taggedItemDetails is set.
				itemsToWrite.Add(new TaggedItemChanged.TaggedItemTagsAdded(taggedItemDetails.Id, this._rootNode.SyncVersion, addedTags.ToArray()));
			}
		}

		/// <summary>
		/// Converts nodes into journal items. includeDescendents controls whether the visit goes
		/// into children; move events are refused and must go through HandleMoveOperation.
		/// </summary>
		private List<VersionedItem> ConvertToSyncObjects(FeedNode.EventType eventType, object extraInfo, bool includeDescendents, bool ignoreShareState, params FeedNode[] nodes)
		{
			if (eventType == FeedNode.EventType.Moved)
				throw new ArgumentException("Move type not allowed in this context");

			var itemsToWrite = new List<VersionedItem>();

			var visitor = new FeedNodeVisitorDelegate()
				{
					VisitNewsFeedItemNode = newsItem =>
					{
						GenStateChanged(newsItem, ignoreShareState, itemsToWrite);
						return includeDescendents;
					},

					VisitSubscriptionNode = item =>
					{
						// A priority-field change is journaled as a PriorityStateChanged only,
						// never as a subscription edit.
						if (extraInfo is SubscriptionNode.PriorityFieldChanged)
						{
							GenPriorityInfoChanged(item, (SubscriptionNode.PriorityFieldChanged)extraInfo, itemsToWrite);
						}
						else
						{
							GenSubscriptionNodeChanged(item, eventType, ignoreShareState, itemsToWrite);
						}
						return includeDescendents;
					},

					VisitFolderNode = item =>
					{
						if (ignoreShareState ||item.Shared)
						{
							GenFolderNodeChanged(item, eventType, extraInfo, ignoreShareState, itemsToWrite);
						}
						return includeDescendents;
					},

					VisitTaggedItems = taggedItems =>
					{
						GenTaggedItemsChanged(taggedItems, eventType, extraInfo, itemsToWrite);
						return includeDescendents;
					},

					VisitTaggedItem = taggedItem =>
					{
						GenTaggedItemChanged(taggedItem, eventType, extraInfo, itemsToWrite);
						return includeDescendents;
					},
				};

			foreach (var node in nodes)
			{
				node.Visit(visitor);
			}

			return itemsToWrite;
		}

		/// <summary>
		/// Looks from i for the first item not yet in checkedItems. i advances to the start of each
		/// new sibling run it passes.
		/// </summary>
		private static bool FindUnMovedItems<T>(List<T> items, ref int i, Dictionary<TreeItemChanged, bool> checkedItems) where T : TreeItemChanged
		{
			for (int index = i; index < items.Count; index++)
			{
				T current = items[index];
				if (index > i)
				{
					T prior = items[index - 1];
					if (prior.NextSibling != current.Id)
					{
						i = index;
					}
				}

				if (!checkedItems.ContainsKey(current))
				{
					return true;
				}
			}

			// all items were checked
			return false;
		}

		/// <summary>
		/// Sorts in place by depth ascending, then by Low descending, so earlier siblings come
		/// first. For example, with siblings A, then B, then C in one folder, A has Low 2 and C has
		/// Low 0, giving the order A, B, C.
		/// </summary>
		private static TreeItemChanged[] SortChangedItems(TreeItemChanged[] items)
		{
			var nodesMap = new Dictionary<Guid, SortValue>();
			foreach (var node in items)
			{
				// store by ID for fast seek value calc
				nodesMap[node.Id] = new SortValue(node);
			}

			// now recursively the keys for each node
			foreach (var node in nodesMap.Values)
			{
				if (!node.IsCalculated)
				{
					node.CalculateKeyValues(nodesMap);
				}
			}

			// Subtraction is safe here because both keys are small non-negative counts.
			Array.Sort(items, (x, y) =>
			{
				var xValue = nodesMap[x.Id];
				var yValue = nodesMap[y.Id];

				int key1 = xValue.High - yValue.High;
				if (key1 == 0)
				{
					key1 = yValue.Low - xValue.Low;
				}

				return key1;
			});

			return items;
		}

		/// <summary>
		/// Puts the folder and subscription changes first, in tree order, and every other change
		/// after them in arrival order.
		/// </summary>
		private static void SortByParentSibling(SyncResponse sr)
		{
			var positionalItems = new List<TreeItemChanged>();
			bool handled = false;

			var visitor = new ChangedItemVisitorDelegate()
			{
				VisitFolderChanged = item =>
				{
					handled = true;
					positionalItems.Add(item);
				},
				VisitSubscriptionChanged = item =>
				{
					handled = true;
					positionalItems.Add(item);
				},
			};

			var otherItems = new List<VersionedItem>();
			foreach (var vi in sr.ChangeList.ChangedItems)
			{
				// Reset for each item, because the visitor sets the flag only for the two
				// positional kinds.
				handled = false;
				vi.Visit(visitor);
				if (!handled)
					otherItems.Add(vi);
			}

			sr.ChangeList.ChangedItems.Clear();

			var items = SortChangedItems(positionalItems.ToArray());

			foreach (var item in items)
			{
				sr.ChangeList.ChangedItems.Add(item);
			}

			sr.ChangeList.ChangedItems.AddRange(otherItems);
		}

		/// <summary>
		/// Rewrites the journal with every item stamped with the new version. Returns true if the
		/// journal had any items.
		/// </summary>
		private bool UpdateStoredChangedList(int syncVersion)
		{
			bool changed = false;
			lock (this._lockObject)
			{
				// Deferred items are flushed first so they are rewritten too.
				this.WriteDeferredItems();

				var changeList = new ChangeList();
				this.GenerateChangesList(changeList);

				// update the changes to reflect that the sync version has now moved.
				foreach (var item in changeList.ChangedItems)
				{
					item.VersionUpdated = syncVersion;
					changed = true;
				}

				// clear the journaling file and write the changes to it.
				ClearJournal(ClearJournalOf.AllItems);
				var s = new StreamingWriter(this.JournalingStreamer.Stream);

				// adjusted new journal to contain the changes
				foreach (var item in changeList.ChangedItems)
				{
					this.LogChangeItemStored("Re-Calculated VersionNumber", (VersionedItem)item);
					s.Write(item);
				}
			}

			return changed;
		}

		/// <summary>
		/// Write all the items in the deferred write list into the
		/// journaling file.  Clears the write buffer.
		/// </summary>
		private void WriteDeferredItems()
		{
			lock (this._lockObject)
			{
				// The empty case returns before any writer is created.
				if (this._deferredItemsToWrite.Count == 0)
					return;

				var streamingWriter = new StreamingWriter(this.JournalingStreamer.Stream);
				foreach (var item in this._deferredItemsToWrite)
				{
					this.LogChangeItemStored("Stream", item);
					streamingWriter.Write(item);
				}
				this._deferredItemsToWrite.Clear();
			}
		}

		/// <summary>
		/// Convert the root node into a series of insert tree change items.
		/// </summary>
		/// <remarks>This can be called at any time, and is ideal for creating e.g. epoch snapshots.</remarks>
		private void GenerateChangesSnapshot()
		{
			// Appends inserts for the whole tree at the current stream position.
			var sw = new StreamingWriter(JournalingStreamer.Stream);

			var itemsToWrite = this.ConvertToSyncObjects(
				FeedNode.EventType.Inserted,
				null,
				true, false, this._rootNode);

			foreach (var item in itemsToWrite)
			{
				sw.Write(item);
			}
		}

		/// <summary>
		/// Converts the feed node into the internal XXXChanged format
		/// ready to send to the server.
		/// </summary>
		/// <param name="sw">The journaling file streamer</param>
		/// <param name="item">the feed node item to convert</param>
		/// <param name="countWritten">an incremental count od the number of items written to the journal</param>
		private void WriteItemAsInsert(StreamingWriter sw, FeedNode item, ref int countWritten)
		{
			var itemsToWrite = this.ConvertToSyncObjects(FeedNode.EventType.Inserted, null, false, false, item);

			foreach (var item2 in itemsToWrite)
			{
				sw.Write(item2);
				countWritten++;
			}
		}

		/// <summary>
		/// Removes the ids the server sent from nodeMap, leaving only local items. When a category
		/// is absent from the response, its remaining items get version -1 and so survive the
		/// removal pass.
		/// </summary>
		private void RemoveServerSentItemsFromMap(NodeMap nodeMap)
		{
			int newsItemCount = 0;
			int foldersCount = 0;
			int subsCount = 0;
			int tagsCount = 0;

			var visitor = new ChangedItemVisitorDelegate()
			{
				VisitNewsItemStateChanged = item =>
				{
					++newsItemCount;
					nodeMap.NewsItems.Remove(item.Id);
				},
				VisitFolderChanged = item =>
				{
					++foldersCount;
					nodeMap.Folders.Remove(item.Id);
				},
				VisitSubscriptionChanged = item =>
				{
					++subsCount;
					nodeMap.Subscriptions.Remove(item.Id);
				},
				VisitTagAdded = item =>
				{
					++tagsCount;
					nodeMap.Tags.Remove(item.TagName);
				},
				VisitTaggedItemAdded = item =>
				{
					++tagsCount;
					nodeMap.TaggedItems.Remove(item.Id);
				},
			};

			foreach (VersionedItem item in this._lastSyncResponse.ChangeList.ChangedItems)
			{
				item.Visit(visitor);
			}

			// for any items of that type that were not in the last sync,
			// their sync version should be -1

			if (newsItemCount == 0)
			{
				// remaining news items are not marked correctly
				foreach (var item in nodeMap.NewsItems)
				{
					item.Value.SyncVersion = -1;
				}
			}

			if (foldersCount == 0 && subsCount == 0)
			{
				// remaining folders are not marked correctly
				foreach (var item in nodeMap.Folders)
				{
					item.Value.SyncVersion = -1;
				}

				// remaining subscriptions are not marked correctly
				foreach (var item in nodeMap.Subscriptions)
				{
					item.Value.SyncVersion = -1;
				}
				// Cleared so that a response with no subscriptions neither removes nor re-journals
				// any.
				nodeMap.Subscriptions.Clear();
			}

			if (tagsCount == 0)
			{
				// remaining taggeditems are not marked correctly
				foreach (var item in nodeMap.TaggedItems)
				{
					item.Value.SyncVersion = -1;
				}
			}
		}

		#region Full Sync File Management
		/// <summary>
		/// Part of the full sync.
		/// 
		/// If newsitems, subscriptions or folders were not in the sync response
		/// and their sync versions are not -1, remove them
		/// </summary>
		private void RemoveVersionedItemsNotInSyncList()
		{
			// An empty full sync removes nothing.
			if (this._lastSyncResponse.ChangeList.ChangedItems.Count == 0)
				return;

			var nodeMap = new NodeMap(this._rootNode,
									  IncludeNodeType.Folders |
									  IncludeNodeType.Subscriptions |
									  IncludeNodeType.NewsItems |
									  IncludeNodeType.TaggedItems);
			this.RemoveServerSentItemsFromMap(nodeMap);

			// remove all the folders from the UI that denote they are not
			// in the last sync values - **except the root folder**

			foreach (var node in nodeMap.Folders.Values)
			{
				// delete if not in the last sync map.
				if (node.SyncVersion != -1 && node.Parent != null)
				{
					node.Parent.RemoveChild(node);
				}
			}

			foreach (var node in nodeMap.Subscriptions.Values)
			{
				if (node.SyncVersion != -1)
				{
					node.Parent.RemoveChild(node);
				}
			}

			foreach (var node in nodeMap.NewsItems.Values)
			{
				if (node.SyncVersion != -1)
				{
					// News items are marked deleted instead of being removed from the tree.
					node.IsUserDeleted = true;
				}
			}

			foreach (var node in nodeMap.TaggedItems.Values)
			{
				if (node.SyncVersion != -1)
				{
					node.Parent.RemoveChild(node);
				}
			}

			foreach (var node in nodeMap.Tags.Values)
			{
				if (node.SyncVersion != -1)
				{
					this._rootNode.TaggedItems.Tags.Remove(node.TagName);
				}
			}
		}

		/// <summary>
		/// Remove anything that is not in the list to be sent to the server
		/// and add the files to the journal ready for the next sync
		/// i.e. effectively snapshot the changes while the sync was proceeding
		/// so new changes are not lost.
		/// </summary>
		/// <remarks>MUST BE CALLED WITH THE LOCK HELD.
		/// </remarks>
		private bool AddServerSyncDiffsToJournal()
		{
			// This builds a new map after the removals, so only items that survived them remain.
			var nodeMap = new NodeMap(this._rootNode,
				IncludeNodeType.Folders | IncludeNodeType.Subscriptions | IncludeNodeType.NewsItems |
				IncludeNodeType.TaggedItems);

			this.RemoveServerSentItemsFromMap(nodeMap);

			// Counts only tree and news-item writes; priority and tag-name writes do not trigger
			// the follow-up sync.
			int countWritten = 0;
			// now write them to the journal in order of folder, subscription, newsitems, and taggeditems.
			// 
			// this insures that within each category, the tree structure is preserved and then writes the
			// next category.
			var sw = new StreamingWriter(JournalingStreamer.Stream);
			foreach (var item in nodeMap.Folders.Values)
			{
				this.WriteItemAsInsert(sw, item, ref countWritten);
			}

			foreach (var item in nodeMap.Subscriptions.Values)
			{
				this.WriteItemAsInsert(sw, item, ref countWritten);

				// re-add the priority information as well as the items
				if (item.ArticlesPublishedCount > 0 || item.AccumulatedPointsLocal > 0)
				{
					var itemsToWrite = new List<VersionedItem>();
					this.GenPriorityInfoChanged(item, SubscriptionNode.PriorityFieldChanged.AccumulatedPointsLocal | SubscriptionNode.PriorityFieldChanged.ArticlesPublishedCount, itemsToWrite);
					foreach (var item2 in itemsToWrite)
					{
						sw.Write(item2);
					}
				}
			}

			foreach (var newsItem in nodeMap.NewsItems.Values)
			{
				// Only read or deleted items are journaled; unread is the default.
				if (newsItem.IsUserDeleted || newsItem.UserReadState == ReadState.Read)
				{
					// write a set since it will be away mostly
					foreach (var item in this.ConvertToSyncObjects(FeedNode.EventType.Dirtied, null, false, false, newsItem))
					{
						sw.Write(item);
						countWritten++;
					}
				}
			}

			foreach (var item in nodeMap.TaggedItems.Values)
			{
				this.WriteItemAsInsert(sw, item, ref countWritten);
			}

			foreach (var tagInfo in nodeMap.Tags.Values)
			{
				sw.Write<VersionedItem>(new TaggedItemChanged.TagAdded(tagInfo.TagName, tagInfo.SyncVersion));
			}

			return countWritten > 0;
		} 
		#endregion

		private void LogChangeItemStored(string storageType, params VersionedItem[] items)
		{
			if (this.LoggingEnabled)
			{
				foreach (VersionedItem item in items)
				{
					Log.WriteLine("Sync: WCLS-{0} {1}", storageType, item);
				}
			}
		}

		private void ProcessEvents()
		{
			// Guards the queue against node_FeedNodeChanged running at the same time.
			lock(this._eventsToProcess)
			{
				if (this._eventsToProcess.Count > 0)
				{
					bool syncNeeded = false;
					foreach(var e in this._eventsToProcess)
					{
						if(e.NeedSync)
						{
							var itemsToWrite = ConvertToSyncObjects(e);

							if (itemsToWrite.Count > 0)
							{
								// When the sync lock is free, items are written to the journal
								// now; otherwise they are deferred and written before the next
								// journal access.
								TryLock.Lock(_lockObject,
									() =>
									{
										this.WriteDeferredItems();
										var streamingWriter = new StreamingWriter(JournalingStreamer.Stream);
										foreach(var item in itemsToWrite)
										{
											this.LogChangeItemStored("Stream", item);
											streamingWriter.Write(item);
											syncNeeded = true;
										}
									},
									() =>
									{
										if (LoggingEnabled)
										{
											LogChangeItemStored("Deferred", itemsToWrite.ToArray());
										}
										this._deferredItemsToWrite.AddRange(itemsToWrite);
										syncNeeded = true;
									}
								);
							}
						}
					}

					if(syncNeeded)
					{
						this._syncTrigger.RaiseDelayedSync();
					}

					// The queue is cleared only after every event was handled.
					this._eventsToProcess.Clear();
				}
			}
		}

		private void LogIgnoreFeedChange(FeedNode.FeedNodeChangedEventArgs args)
		{
			if (LoggingEnabled)
			{
				var visitor = new FeedNode.EventArgsDelegateVisitor()
				{
					VisitDeleted = deleted =>
					{
						foreach (var n in deleted.FeedNodes)
						{
							Log.WriteLine("Sync: Ignoring *delete* {0}, {1}", n.Id, n);
						}
					},
					VisitDirtied = dirtied =>
					{
						foreach (var n in dirtied.FeedNodes)
						{
							Log.WriteLine("Sync: Ignoring *dirty* {0}, {1}", n.Id, n);
						}
					}
				};

				args.Visit(visitor);
			}
		}

		private void node_FeedNodeChanged(object sender, FeedNode.FeedNodeChangedEventArgs e)
		{
			// If it is a sync drive, ignore feed changes
			// Also ignore feed changes if this is a brand-new-starting-over database.
			if (this._ignoreFeedChanges || this._rootNode.SyncVersion == -1)
			{
				this.LogIgnoreFeedChange(e);
				return;
			}

			// Only queued here; ProcessEvents turns the queue into journal items.
			if(e.NeedSync)
			{
				lock(this._eventsToProcess)
				{
					this._eventsToProcess.Add(e);
				}
			}
		}

		/// <summary>
		/// Convert a feed state into a syncro state as far as is possible
		/// - an exhaustive switch is needed here.
		/// </summary>
		/// <param name="eventType">The state of the item</param>
		/// <param name="changeType">The syncro value</param>
		/// <returns>true if the value could be reliably converted</returns>
		private static bool TryConvertToSyncroState(FeedNode.EventType eventType, out ChangeType changeType)
		{
			// Unknown event types map to Edit and return false, so callers skip them.
			bool returnedValue = true;

			switch (eventType)
			{
			case FeedNode.EventType.Deleted:
				changeType = ChangeType.Removed;
				break;
			case FeedNode.EventType.Dirtied:
				changeType = ChangeType.Changed;
				break;
			case FeedNode.EventType.Inserted:
				changeType = ChangeType.Added;
				break;
			default:
				changeType = ChangeType.Changed;
				returnedValue = false;
				break;
			}

			return returnedValue;
		}

		private static bool TrySyncStateToNewsState(NewsItemChanged.State syncState, out ReadState newsItemState)
		{
			bool returnedValue = true;

			switch (syncState)
			{
			case NewsItemChanged.State.Read:
				newsItemState = ReadState.Read;
				break;
			case NewsItemChanged.State.Unread:
				newsItemState = ReadState.Unread;
				break;
			case NewsItemChanged.State.Updated:
				newsItemState = ReadState.Updated;
				break;
			// Unknown states return false, so callers leave the local state unchanged.
			default:
				returnedValue = false;
				newsItemState = ReadState.Unread;
				break;
			}

			return returnedValue;
		}

		/// <summary>
		/// Null after Dispose, when the root node has been cleared.
		/// </summary>
		private JournalingStreamer JournalingStreamer
		{
			get
			{
				if (this._rootNode != null)
				{
					return this._rootNode.JournalingStreamer;
				}
				return null;
			}
		}

		private void ProcessPriorityAddEdit(PriorityAddEditSearchTerm item)
		{
			var searchTerm = this.FindSearchFromId(item.Id);
			var newTerm = false;
			if (searchTerm == null)
			{
				searchTerm = new SearchTerm();
				searchTerm.Id = item.Id;
				newTerm = true;
			}
			// The integer direction is cast with no range check.
			searchTerm.PriorityBoostDirection = (PriorityBoostDirection)item.BoostDirection;
			searchTerm.QueryText = item.SearchTerm;
			searchTerm.SyncVersion = item.VersionUpdated;
			if (newTerm)
			{
				// Added only when new, so existing terms keep their place in the list.
				this._rootNode.SearchTerms.Add(searchTerm);
			}
		}

		/// <summary>
		/// Externalised from the closure.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private SearchTerm FindSearchFromId(Guid id)
		{
			SearchTerm searchTerm = null;
			foreach (var st in this._rootNode.SearchTerms)
			{
				if (st.Id == id)
				{
					searchTerm = st;
					break;
				}
			}
			return searchTerm;
		}

		/// <summary>
		/// Externalised from the closure.
		/// </summary>
		/// <param name="item"></param>
		private void ProcessPriorityRemove(PriorityRemoveSearchTerm item)
		{
			var searchTerm = FindSearchFromId(item.Id);
			if (searchTerm != null)
			{
				this._rootNode.SearchTerms.Remove(searchTerm);
			}

		}
	}
}
