/*
 * Root of all change items: holds the item Id and the version at which the item was updated,
 * declares the abstract visitor entry point, and registers handlers both for these two fields and
 * for lists of items.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public abstract class VersionedItem
	{
		protected VersionedItem()
		{
		}
		
		public Guid Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public int VersionUpdated;

		public abstract void Visit(ChangedItemVisitor visitor);

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<List<VersionedItem>>(
				delegate(StreamingReader reader, object o)
				{
					// Appends to a passed list without clearing it; a stream holding a count of 3
					// adds three items, each read with the Object hint the writer used.
					List<VersionedItem> l = o == null ? new List<VersionedItem>() : (List<VersionedItem>)o;
					int count = reader.ReadInt();
					for (int i = 0; i < count; i++)
					{
						VersionedItem item = reader.Read<VersionedItem>(SerializationHint.Object);
						l.Add(item);
					}
					return l;
				}, 
				delegate(StreamingWriter writer, object o)
				{
					List<VersionedItem> l = (List<VersionedItem>) o;
					writer.Write(l.Count);
					foreach (VersionedItem item in l)
						writer.Write(item, SerializationHint.Object);
				});
			
			TypeHandlers.RegisterTypeHandler<VersionedItem>(_version,
				delegate(StreamingReader reader, object o)
				{
					VersionedItem instance = (VersionedItem) o;
					instance.Id = reader.Read<Guid>();
					instance.VersionUpdated = reader.ReadInt();
					// Returns null because callers fill an existing instance through
					// ReadIntoObjectContents and ignore the result.
					return null;
				},
				delegate(StreamingWriter writer, object o)
				{
					VersionedItem instance = (VersionedItem)o;
					writer.Write(instance.Id);
					writer.Write(instance.VersionUpdated);
				});

		}

		private static short _version = 1;

		private Guid _id;
	}
}
