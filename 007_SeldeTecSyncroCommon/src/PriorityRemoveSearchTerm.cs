/*
 * A priority search-term removal that holds no fields beyond the item Id and VersionUpdated, so
 * its stream is just the VersionedItem contents.
 */
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public class PriorityRemoveSearchTerm : PrioritySearchChange
	{
		public override void Visit(ChangedItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<PriorityRemoveSearchTerm>(1,
				delegate(StreamingReader reader, object o)
				{
					PriorityRemoveSearchTerm instance = (o == null) ? new PriorityRemoveSearchTerm() : (PriorityRemoveSearchTerm)o;
					// Reuses a passed instance or creates one, then fills only the two base
					// fields; the version 1 is passed as a literal rather than through a _version
					// field.
					reader.ReadIntoObjectContents<VersionedItem>(instance);
					return instance;
				},
				delegate(StreamingWriter writer, object o)
				{
					PriorityRemoveSearchTerm instance = (PriorityRemoveSearchTerm)o;
					writer.WriteObjectContents<VersionedItem>(instance);
				});

		}
	}
}
