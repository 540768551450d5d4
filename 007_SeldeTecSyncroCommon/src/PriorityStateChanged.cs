/*
 * Reports priority counters as three nullable ints and routes to the visitor's
 * PriorityStateChanged overload; it derives from VersionedItem directly, not from
 * PrioritySearchChange.
 */
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public class PriorityStateChanged : VersionedItem
	{
		/// <summary>
		/// Null is distinct from zero here: a null counter is written and read back as null through
		/// the int? handlers.
		/// </summary>
		public int? AccumulatedPointsLocal;
		public int? AccumulatedPointsServer;
		public int? ArticlesPublished;

		public override void Visit(ChangedItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<PriorityStateChanged>(1,
				delegate(StreamingReader reader, object o)
				{
					PriorityStateChanged instance = (o == null) ? new PriorityStateChanged() : (PriorityStateChanged)o;
					reader.ReadIntoObjectContents<VersionedItem>(instance);
					// The three counters are read in declaration order after the base fields, the
					// same order the writer uses.
					instance.AccumulatedPointsLocal = reader.Read<int?>();
					instance.AccumulatedPointsServer = reader.Read<int?>();
					instance.ArticlesPublished = reader.Read<int?>();
					return instance;
				},
				delegate(StreamingWriter writer, object o)
				{
					PriorityStateChanged instance = (PriorityStateChanged)o;
					writer.WriteObjectContents<VersionedItem>(instance);
					writer.Write(instance.AccumulatedPointsLocal);
					writer.Write(instance.AccumulatedPointsServer);
					writer.Write(instance.ArticlesPublished);
				});

		}
	}
}
