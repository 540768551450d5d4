/*
 * A subscription change in the feed tree that adds a title, a description and two links to the
 * tree position fields, serialized under version 1.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public class SubscriptionChanged : TreeItemChanged
	{
		public string Title;
		public string Description;
		/// <summary>
		/// Both links go through the registered Uri handler, which SyncroIdentityPolicy maps to id
		/// 4.
		/// </summary>
		public Uri XmlLink;
		public Uri WebSiteLink;

		public override void Visit(ChangedItemVisitor visitor)
		{
			visitor.Visit(this);
		}
		public override string ToString()
		{
			return String.Format("Subscription {0}: {1} ", ChangeType, Title);
		}

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<SubscriptionChanged>(_version,
				delegate(StreamingReader reader, object o)
				{
					SubscriptionChanged instance = (o == null) ? new SubscriptionChanged() : (SubscriptionChanged)o;
					// Reads the TreeItemChanged contents first and then the four fields in
					// declaration order; SubscriptionChangedV2 reads this whole block before its
					// own fields, so changing it also changes the V2 layout.
					reader.ReadIntoObjectContents<TreeItemChanged>(instance);
					instance.Title = reader.Read<string>();
					instance.Description = reader.Read<string>();
					instance.XmlLink = reader.Read<Uri>();
					instance.WebSiteLink = reader.Read<Uri>();
					return instance;
				},
				delegate(StreamingWriter writer, object o)
				{
					SubscriptionChanged instance = (SubscriptionChanged)o;
					writer.WriteObjectContents<TreeItemChanged>(instance);
					writer.Write(instance.Title);
					writer.Write(instance.Description);
					writer.Write(instance.XmlLink);
					writer.Write(instance.WebSiteLink);
				});
		}

		private static short _version = 1;
	}
}
