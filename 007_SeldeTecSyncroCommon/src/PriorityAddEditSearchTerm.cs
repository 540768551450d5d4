/*
 * A priority search-term change that carries the term text, an int BoostDirection and a Context,
 * serialized under handler version 1.
 */
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public class PriorityAddEditSearchTerm : PrioritySearchChange
	{
		public Context Context;
		public string SearchTerm;
		public int BoostDirection;

		public override void Visit(ChangedItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<PriorityAddEditSearchTerm>(1,
			delegate(StreamingReader reader, object o)
			{
				PriorityAddEditSearchTerm instance = (o == null) ? new PriorityAddEditSearchTerm() : (PriorityAddEditSearchTerm)o;
				// Base fields are read through the VersionedItem handler directly, since
				// PrioritySearchChange adds nothing and registers no handler of its own.
				reader.ReadIntoObjectContents<VersionedItem>(instance);
				instance.SearchTerm = reader.Read<string>();
				instance.BoostDirection = reader.ReadInt();
				// Context is written as a plain int and cast back, and it comes last on the stream
				// although it is declared first; reader and writer must keep this order.
				instance.Context = (Context)reader.ReadInt();
				return instance;
			},
			delegate(StreamingWriter writer, object o)
			{
				PriorityAddEditSearchTerm instance = (PriorityAddEditSearchTerm) o;
				writer.WriteObjectContents<VersionedItem>(instance);
				writer.Write(instance.SearchTerm);
				writer.Write(instance.BoostDirection);
				writer.Write((int)instance.Context);
			});

		}
	}
}
