/*
 * Serializes a batch of changed items with a version number: the stream holds the Version int and
 * then the ChangedItems contents, and the handler pair below reads and writes them in that order.
 */
using System;
using System.Collections.Generic;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public sealed class ChangeList
	{
		public int Version;
		public List<VersionedItem> ChangedItems = new List<VersionedItem>();

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<ChangeList>(_version,
				delegate(StreamingReader reader, object o)
				{
					// The reader ignores any passed object and builds a new ChangeList, then
					// appends the read items to its empty list.
					ChangeList instance = new ChangeList();
					instance.Version = reader.Read<int>();
					reader.ReadIntoObjectContents<List<VersionedItem>>(instance.ChangedItems);
					return instance;
				},
				delegate(StreamingWriter writer, object o)
				{
					ChangeList instance = (ChangeList)o;
					writer.Write(instance.Version);
					writer.WriteObjectContents<List<VersionedItem>>(instance.ChangedItems);
				});
		}

		private static short _version = 1;
	}
}
