/*
 * Abstract base for changes that place an item in a tree, adding a parent node, a next sibling and
 * a ChangeType to the versioned fields. Its handler serializes just these parts, and the folder
 * and subscription handlers call it before writing their own fields.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
	[AutoRegisterTypeHandler]
	public abstract class TreeItemChanged : VersionedItem
	{
		protected TreeItemChanged()
		{
		}

		public Guid ParentNode
		{
			get { return _parentNode; }
			set { _parentNode = value; }
		}
		public Guid NextSibling
		{
			get { return _nextSibling; }
			set { _nextSibling = value; }
		}

		public ChangeType ChangeType;

		private static void RegisterTypeHandler()
		{
			TypeHandlers.RegisterTypeHandler<TreeItemChanged>(_version,
				delegate(StreamingReader reader, object o)
				{
					// The class is abstract, so the reader never creates an instance; it casts the
					// object the subclass reader passes in and fills it.
					TreeItemChanged instance = (TreeItemChanged)o;
					reader.ReadIntoObjectContents<VersionedItem>(instance);
					instance.ParentNode = reader.Read<Guid>();
					instance.NextSibling = reader.Read<Guid>();
					instance.ChangeType = (ChangeType) reader.ReadInt();
					return instance;
				},
				delegate(StreamingWriter writer, object o)
				{
					TreeItemChanged instance = (TreeItemChanged)o;
					writer.WriteObjectContents<VersionedItem>(instance);
					writer.Write(instance.ParentNode);
					writer.Write(instance.NextSibling);
					writer.Write((int)instance.ChangeType);
				});
		}

		private static short _version = 1;

		private Guid _parentNode;
		private Guid _nextSibling;

	}
}
