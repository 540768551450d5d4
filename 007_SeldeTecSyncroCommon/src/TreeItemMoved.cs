using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// A TreeItem has been moved.
    /// </summary>
    [AutoRegisterTypeHandler]
    public class TreeItemMoved : VersionedItem
    {
        /// <summary>
        /// Both targets default to Guid.Empty until set.
        /// </summary>
        private Guid _newParentNode;
        private Guid _newNextSibling;

        /// <summary>
        /// Visitor pattern implementation.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Visit(ChangedItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// The new parent node that <see cref="VersionedItem.Id"/> should be moved to.
        /// </summary>
        public Guid NewParentNode
        {
            get { return _newParentNode; }
            set { _newParentNode = value; }
        }

        /// <summary>
        /// The next new sibling in the new parent node after which <see cref="VersionedItem.Id"/> should be moved.
        /// </summary>
        public Guid NewNextSibling
        {
            get { return _newNextSibling; }
            set { _newNextSibling = value; }
        }

        /// <summary>
        /// Written as the format version of this type; the parent-then-sibling order below depends
        /// on it.
        /// </summary>
        private static short _version = 1;

        /// <summary>
        /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
        /// </summary>
        static void RegisterTypeHandler()
        {
            // Layout is VersionedItem contents, then new parent, then new next sibling; swapping
            // the two Guids on one side would silently move items to the wrong place.
            TypeHandlers.RegisterTypeHandler<TreeItemMoved>(_version,
                delegate(StreamingReader reader, object o)
                {
                    TreeItemMoved item = (o == null) ? new TreeItemMoved() : (TreeItemMoved)o;
                    reader.ReadIntoObjectContents<VersionedItem>(item);
                    item.NewParentNode = reader.Read<Guid>();
                    item.NewNextSibling = reader.Read<Guid>();
                    return item;
                },
                delegate(StreamingWriter writer, object o)
                {
                    TreeItemMoved item = (TreeItemMoved)o;
                    writer.WriteObjectContents<VersionedItem>(item);
                    writer.Write(item.NewParentNode);
                    writer.Write(item.NewNextSibling);
                });
        }

    }
}
