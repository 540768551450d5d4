using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeldeTec.Utility.Serialization.Streaming;
using Xunit;

namespace SeldeTec.Syncro.Common.Tests
{
	/// <summary>
	/// The serializer's rules that the change records rest on.
	/// </summary>
	public class StreamingRulesTests
	{
		[Fact]
		public void WritesTheHighestVersionAndReadsTheVersionInTheStream()
		{
			SubscriptionChangedV2 v2 = Records.V2();
			MemoryStream stream = new MemoryStream();
			StreamingWriter writer = new StreamingWriter(stream);
			writer.WriteObjectContents(v2);
			Assert.Equal(new byte[] { 2, 0 }, stream.ToArray().Take(2));
			// The same record as version 1 wrote it, before FilterStyle was added.
			writer.Write<short>(1);
			writer.WriteObjectContents<SubscriptionChanged>(v2);
			writer.Write(v2.ContentDisplayStyle);
			writer.Write(v2.UserPrioritySetting);
			writer.Write(v2.IncludeFilterExpression);
			// A version nothing registered.
			writer.Write<short>(3);

			stream.Position = 0;
			StreamingReader reader = new StreamingReader(stream);
			SubscriptionChangedV2 current = new SubscriptionChangedV2();
			reader.ReadIntoObjectContents<SubscriptionChangedV2>(current);
			Records.AssertFieldsEqual(v2, current);
			SubscriptionChangedV2 old = new SubscriptionChangedV2();
			reader.ReadIntoObjectContents<SubscriptionChangedV2>(old);
			v2.FilterStyle = null;
			Records.AssertFieldsEqual(v2, old);
			Assert.Throws<InvalidDataException>(() => reader.ReadIntoObjectContents<SubscriptionChangedV2>(new SubscriptionChangedV2()));
		}

		[Fact]
		public void AppendedRecordsReadBackAsTheirRuntimeTypes()
		{
			// Like the client's journal: a new writer per record, appended to one stream with no
			// policy, read record after record until the end.
			List<VersionedItem> items = Records.AllKinds();
			MemoryStream journal = new MemoryStream();
			foreach (VersionedItem item in items)
				new StreamingWriter(journal).Write(item);

			journal.Position = 0;
			StreamingReader reader = new StreamingReader(journal);
			List<VersionedItem> read = new List<VersionedItem>();
			while (journal.Position != journal.Length)
				read.Add(reader.Read<VersionedItem>());
			Records.AssertFieldsEqual(items, read);
		}

		[Fact]
		public void NullsSurvive()
		{
			// Strings, Uris, the tag list, DateTime? and int? left null, and a null Username.
			SyncRequest request = new SyncRequest { ChangeList = new ChangeList() };
			request.ChangeList.ChangedItems.Add(new TaggedItemChanged.TaggedItemAdded { Id = Records.G(1) });
			request.ChangeList.ChangedItems.Add(new SubscriptionChangedV2 { Id = Records.G(2) });
			request.ChangeList.ChangedItems.Add(new PriorityStateChanged { Id = Records.G(3) });
			Records.AssertFieldsEqual(request, Records.RoundTrip(request));

			// A null object.
			Records.AssertFieldsEqual(new SyncRequest(), Records.RoundTrip(new SyncRequest()));
		}

		[Fact]
		public void BadStreamsAndUnmappedTypesThrow()
		{
			// An id the policy doesn't assign.
			MemoryStream stream = new MemoryStream();
			StreamingWriter writer = new StreamingWriter(stream, SyncroIdentityPolicy.Instance);
			writer.Write(true);
			writer.Write<short>(18);
			stream.Position = 0;
			Assert.Throws<InvalidDataException>(() => new StreamingReader(stream, SyncroIdentityPolicy.Instance).Read<VersionedItem>());

			// A type the policy doesn't map can't be written polymorphically.
			Assert.Throws<System.InvalidOperationException>(() => new StreamingWriter(new MemoryStream(), SyncroIdentityPolicy.Instance).Write<object>(new ChangeList()));

			// A stream cut short.
			stream = new MemoryStream();
			new StreamingWriter(stream).Write(Records.V2(), SerializationHint.Object);
			stream.SetLength(stream.Length - 1);
			stream.Position = 0;
			Assert.Throws<EndOfStreamException>(() => new StreamingReader(stream).Read<VersionedItem>(SerializationHint.Object));
		}
	}
}
