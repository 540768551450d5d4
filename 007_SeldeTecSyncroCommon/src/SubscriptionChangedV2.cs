/*
 * Extends the subscription change with display, priority and filter settings and keeps two stream
 * layouts: version 1 writes the inherited block plus three fields, and version 2 adds FilterStyle
 * after them. The static helper methods hold the version 1 logic, and the version 2 handler calls
 * them before it handles FilterStyle. ToV1 copies the inherited fields into a plain
 * SubscriptionChanged and drops the extra settings.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public class SubscriptionChangedV2 : SubscriptionChanged
	{
		public int ContentDisplayStyle;
		public int UserPrioritySetting;
		public string IncludeFilterExpression;
		/// <summary>
		/// Stays null when a version 1 stream fills a newly created instance, since only the
		/// version 2 layout carries it.
		/// </summary>
		public int? FilterStyle = null;

		public override void Visit(ChangedItemVisitor visitor)
		{
			visitor.Visit(this);
		}
		public override string ToString()
		{
			return String.Format("SubscriptionV2 {0}: {1} ", ChangeType, Title);
		}

		/// <summary>
		/// The copy lacks the four V2 fields, and its Visit routes to the SubscriptionChanged
		/// overload instead of the V2 one.
		/// </summary>
		public SubscriptionChanged ToV1()
		{
			return new SubscriptionChanged()
			       	{
			       		Id = Id,
			       		VersionUpdated = VersionUpdated,
			       		Title = Title,
			       		Description = Description,
			       		XmlLink = XmlLink,
			       		WebSiteLink = WebSiteLink,
			       		ChangeType = ChangeType,
			       		ParentNode = ParentNode,
			       		NextSibling = NextSibling
			       	};
		}

		static private object ReadVersion1(StreamingReader reader, object o)
		{
			SubscriptionChangedV2 instance = (o == null) ? new SubscriptionChangedV2() : (SubscriptionChangedV2) o;
			reader.ReadIntoObjectContents<SubscriptionChanged>(instance);
			instance.ContentDisplayStyle = reader.ReadInt();
			instance.UserPrioritySetting = reader.ReadInt();
			instance.IncludeFilterExpression = reader.Read<string>();
			return instance;
		}

		static private void WriteVersion1(StreamingWriter writer, object o)
		{
			SubscriptionChangedV2 instance = (SubscriptionChangedV2) o;
			writer.WriteObjectContents<SubscriptionChanged>(instance);
			writer.Write(instance.ContentDisplayStyle);
			writer.Write(instance.UserPrioritySetting);
			writer.Write(instance.IncludeFilterExpression);
		}

		private static void RegisterTypeHandler()
		{
			// Registers the version 1 handler pair first and then the _version (2) pair for the
			// same type.
			TypeHandlers.RegisterTypeHandler<SubscriptionChangedV2>(1, ReadVersion1, WriteVersion1);
			TypeHandlers.RegisterTypeHandler<SubscriptionChangedV2>(_version,
			delegate(StreamingReader reader, object o)
			{
				SubscriptionChangedV2 instance = (SubscriptionChangedV2)ReadVersion1(reader, o);
				instance.FilterStyle = reader.Read<int?>();
				return instance;
			},
			delegate(StreamingWriter writer, object o)
			{
				SubscriptionChangedV2 instance = (SubscriptionChangedV2)o;
				WriteVersion1(writer, instance);
				writer.Write(instance.FilterStyle);
			});
		}

		private static short _version = 2;
	}
}
