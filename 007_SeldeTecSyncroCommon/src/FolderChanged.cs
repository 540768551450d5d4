/*
 * A folder change in the tree that adds a Title to the tree position fields and routes itself to
 * the visitor's FolderChanged overload.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public class FolderChanged : TreeItemChanged
	{
		public string Title;

		public override void Visit(ChangedItemVisitor visitor)
		{
			visitor.Visit(this);
		}
		public override string ToString()
		{
			return String.Format("Folder {0}: {1} ", ChangeType, Title);
		}

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<FolderChanged>(_version,
				delegate(StreamingReader reader, object o)
				{
					// Fills the passed instance when a caller supplies one and creates one
					// otherwise; the base tree fields come first and Title after them, the same
					// order the writer uses.
					FolderChanged instance = (o == null) ? new FolderChanged() : (FolderChanged)o;
					reader.ReadIntoObjectContents<TreeItemChanged>(instance);
					instance.Title = reader.Read<string>();
					return instance;
				},
				delegate(StreamingWriter writer, object o)
				{
					FolderChanged instance = (FolderChanged)o;
					writer.WriteObjectContents<TreeItemChanged>(instance);
					writer.Write(instance.Title);
				});
		}

		private static short _version = 1;
	}
}
