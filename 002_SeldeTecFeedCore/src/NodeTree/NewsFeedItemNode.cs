/*
 * Represents one feed item, adding publication date, link, description, category, author, read
 * state, deletion and activity flags and priority data to FeedNode. Each setter raises
 * OnFeedDirtied only on a real change: needSync is true for read state, active and user-deleted
 * changes, and false for the rest. Attaching the item to a SubscriptionNode parent copies that
 * subscription's Shared flag. Author falls back to the subscription's author. Stream handlers for
 * versions 2 to 4 read the base FeedNode contents first, then the item fields, with each version
 * appending to the previous layout.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.FeedCore.NodeTree
{
	[System.Diagnostics.DebuggerDisplay("NewsFeedItemNode[Title={Title},Parent={Parent.Title}]")]
	[AutoRegisterTypeHandler]
	public class NewsFeedItemNode : FeedNode, IComparable
	{
		#region contructor
		public NewsFeedItemNode()
		{
		}

		/// <summary>
		/// Returns true if this item is shared.
		/// </summary>
		public bool IsShared { get { return _shared; } }

		#endregion


		#region overrides
		/// <summary>
		/// Kept on the base Id hash, which stays consistent with Equals because both compare the
		/// id.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Adds publication date, link, category and description to the base comparison;
			// author, read state and the flags are not compared.
			if (!base.Equals(obj))
				return false;

			NewsFeedItemNode node = obj as NewsFeedItemNode;
			return
				node != null &&
				object.Equals(node._publicationDate, this._publicationDate) &&
				object.Equals(node._link, this._link) &&
				object.Equals(node._category, this._category) &&
				object.Equals(node._description, this._description);
		}
		#endregion

		#region public properties

		/// <summary>
		/// Starts true and changes only through Parent when the new parent is a SubscriptionNode;
		/// that change raises no event.
		/// </summary>
		private bool _shared = true;

		private bool _isActiveOnFeed = true;


		public DateTime? PublicationDate
		{
			get
			{
				return _publicationDate;
			}
			set
			{
				if (_publicationDate != value)
				{
					_publicationDate = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public override FeedNode Parent
		{
			get { return base.Parent; }
			// The flag is copied before the base cycle and thread checks run, so it already
			// reflects the new subscription if those checks throw; other parents, including null,
			// leave it as it was.
			protected internal set
			{
				// The shared flag follows the new parent subscription, not the old parent.
				if (value is SubscriptionNode)
					_shared = ((SubscriptionNode)value).Shared;

				base.Parent = value;
			}
		}

		public SubscriptionNode ParentSubscription
		{
			get
			{
				// Null when there is no parent or the parent is not a SubscriptionNode.
				return base.Parent as SubscriptionNode;
			}
			set
			{
				// Goes through the Parent override, so the shared flag and the base checks apply.
				this.Parent = value;
			}
		}

		public Uri Link
		{
			get
			{
				return _link;
			}
			set
			{
				if (_link != value)
				{
					_link = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				if (_description != value)
				{
					_description = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public string Synopsis
		{
			get { return this.Description; }
		}

		public string Category
		{
			get
			{
				return _category;
			}
			set
			{
				if (_category != value)
				{
					_category = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public ReadState UserReadState
		{
			get
			{
				return _userReadState;
			}
			set
			{
				if (_userReadState != value)
				{
					_userReadState = value;
					this.OnFeedDirtied(true, new FeedNode[] { this });
				}
			}
		}

		public override bool Visit(FeedNodeVisitor visitor)
		{
			// Here this has static type NewsFeedItemNode, so overload resolution can pick a more
			// specific visitor method than the base Visit does.
			bool response = visitor.Visit(this);
			visitor.PostVisit(this);
			return response;
		}

		public System.Nullable<bool> HasStateOnServer = null;

		#endregion

		#region members
		private DateTime? _publicationDate;
		private Uri _link;
		private string _description;
		private ReadState _userReadState;
		private string _category;

		public System.Nullable<double> PriorityFinalScore;
		public System.Nullable<Priority> PriorityCalculated;
		public int PriorityScoreVersion = -1;

		private DateTime _createdDate;

		private bool _isUserDeleted;
		private string _author;

		[Flags]
		public enum PriorityPointType : byte
		{
			/// <summary>
			/// Flags combine bitwise, e.g. Read | Tagged is 0x05, and version 4 stores the whole
			/// set as one byte.
			/// </summary>
			Read = 0x01,
			Navigated = 0x02,
			Tagged = 0x04
		}

		private PriorityPointType _priorityPointTypesAdded = 0;
		public PriorityPointType PriorityPointTypesAdded
		{
			get
			{
				return _priorityPointTypesAdded;
			}
			set 
			{
				if (_priorityPointTypesAdded != value)
				{
					_priorityPointTypesAdded = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public TaggedItem AssociatedTaggedItem
		{
			get
			{
				// Null for an item not under a RootNode; otherwise looks the item up by Id in the
				// root's tagged items.
				if (this.RootNode == null)
					return null;
				else
					return this.RootNode.TaggedItems.Find(this.Id);
			}
		}

		public string Author
		{
			get
			{
				// A null or empty own author defers to the parent subscription's Author; a set
				// value wins.
				if (string.IsNullOrEmpty(_author) && this.ParentSubscription != null)
					return this.ParentSubscription.Author;

				return _author;
			}
			set
			{
				if (_author != value)
				{
					_author = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}

		public bool IsActiveOnFeed
		{
			get { return _isActiveOnFeed; }
			set
			{
				if (_isActiveOnFeed != value)
				{
					_isActiveOnFeed = value;
					this.OnFeedDirtied(true, new FeedNode [] {this});
				}
			}
		}

		public virtual bool IsUserDeleted
		{
			get { return _isUserDeleted; }
			set
			{
				if (_isUserDeleted != value)
				{
					_isUserDeleted = value;
					this.OnFeedDirtied(true, new FeedNode[] { this });
				}
			}
		}

		public DateTime CreatedDate
		{
			get
			{
				return _createdDate;
			}
			set
			{
				if (_createdDate != value)
				{
					_createdDate = value;
					this.OnFeedDirtied(false, new FeedNode[] { this });
				}
			}
		}
		#endregion

		#region Version Handlers

		private const int _version = 4;

		private static object ReadV2Object(StreamingReader reader, object o)
		{
			NewsFeedItemNode node;
			if (o != null)
				node = (NewsFeedItemNode)o;
			else
				node = new NewsFeedItemNode();

			// Base FeedNode fields come first, then the item fields in the order the version 4
			// writer emits them.
			reader.ReadIntoObjectContents<FeedNode>(node);
			node._publicationDate = reader.Read<DateTime?>();
			node._link = reader.Read<Uri>();
			node._description = reader.Read<string>();
			// Read state is stored as its int value.
			node._userReadState = (ReadState)reader.ReadInt();
			node._category = reader.Read<string>();
			node._createdDate = reader.ReadDateTime();

			node._isUserDeleted = reader.ReadBool();
			node._isActiveOnFeed = reader.ReadBool();

			return node;
		}

		private static object ReadV3Object(StreamingReader reader, object o)
		{
			NewsFeedItemNode node = (NewsFeedItemNode)ReadV2Object(reader, o);
			// Version 3 appends the author.
			node._author = reader.Read<string>();
			return node;
		}

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<NewsFeedItemNode>(
				2, new ReadTypeFromStreamHandler(ReadV2Object), null);
			TypeHandlers.RegisterTypeHandler<NewsFeedItemNode>(
				3, new ReadTypeFromStreamHandler(ReadV3Object), null);
			TypeHandlers.RegisterTypeHandler<NewsFeedItemNode>(
				4,
				delegate(StreamingReader reader, object o)
				{
					NewsFeedItemNode node = (NewsFeedItemNode)ReadV3Object(reader, o);
					// Version 4 appends the priority flags as a single byte.
					node._priorityPointTypesAdded = (PriorityPointType)reader.ReadByte();
					return node;
				},
				delegate(StreamingWriter writer, object o)
				{
					NewsFeedItemNode node = ((NewsFeedItemNode)o);
					// Writes the version 4 layout: base contents, the version 2 fields, author,
					// then priority flags.
					writer.WriteObjectContents<FeedNode>(node);

					writer.Write<DateTime?>(node._publicationDate);
					writer.Write<Uri>(node._link);
					writer.Write<string>(node._description);
					writer.Write((int)node._userReadState);
					writer.Write<string>(node._category);
					writer.Write(node._createdDate);
					writer.Write(node._isUserDeleted);
					writer.Write(node._isActiveOnFeed);
					writer.Write<string>(node._author);
					writer.Write((byte)node._priorityPointTypesAdded);
				});
		}

		#endregion


		int IComparable.CompareTo(object obj)
		{
			// Orders items by the string form of their Ids; a null argument gives -1.
			NewsFeedItemNode p2 = obj as NewsFeedItemNode;
			int rp = -1;

			if (obj != null)
			{
				Guid id = this.Id;
				rp = String.Compare(id.ToString(), p2.Id.ToString());
			}
			return rp;
		}
	}
}
