using System;
using SeldeTec.Utility.Serialization.Streaming;
using Extensions=SeldeTec.Utility.Serialization.Streaming.StaticStreamSerializer;
namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// A base class representing change to a <see cref="NewsItem"/>.
    /// </summary>
    public abstract class NewsItemChanged : VersionedItem
    {
        /// <summary>
        /// The read state of an item.
        /// </summary>
        public enum State : byte
        {
            /// <summary>
            /// The item has not been read.
            /// </summary>
            Unread = 0,
            /// <summary>
            /// The item has been read.
            /// </summary>
            Read = 1,
            /// <summary>
            /// The item has been updated and is unread.
            /// </summary>
            Updated = 2
        };
        /// <summary>
        /// A class encapsulating recognized changes to a <see cref="NewsItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public sealed class StateChanged : NewsItemChanged
        {
            /// <summary>
            /// The new read state of the item.
            /// </summary>
            public State NewReadState;
            /// <summary>
            /// The item has been deleted by the user.
            /// </summary>
            public bool IsDeleted;

            /// <summary>
            /// The standard constructor.
            /// </summary>
            /// <param name="id">The <see cref="NewsItem.Id"/>.</param>
            /// <param name="state">The <see cref="NewReadState"/>.</param>
            /// <param name="isDeleted">The <see cref="IsDeleted"/> state.</param>
            /// <param name="versionUpdated">The <see cref="VersionedItem.VersionUpdated"/> state.</param>
            public StateChanged(Guid id, State state, bool isDeleted, int versionUpdated)
            {
                // Id and VersionUpdated live on VersionedItem and are written by its own handler,
                // ahead of the fields of this class.
                this.Id = id;
                this.NewReadState = state;
                this.VersionUpdated = versionUpdated;
                this.IsDeleted = isDeleted;
            }

            /// <summary>
            /// Helpful overload for debugging.
            /// </summary>
            /// <returns>A helpful string.</returns>
            public override string ToString()
            {
                // A deleted item shows as "Deleted" in place of its read state, although the read
                // state is still set and still serialized.
                return String.Format("StateChange Id={0}, State={1}", Id, IsDeleted ? "Deleted" : NewReadState.ToString());
            }
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private StateChanged()
            {
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Registered without a version number, unlike the request and response types.
                TypeHandlers.RegisterTypeHandler<StateChanged>(
                    delegate(StreamingReader reader, Object o)
                        {
                            StateChanged item = new StateChanged();
                            // The VersionedItem part is read first, then the state byte, then the
                            // delete flag; the writer below must keep the same order.
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            // The state travels as one byte and is cast back with no range check,
                            // so a byte outside 0 to 2 yields an undefined State value.
                            item.NewReadState = (State)reader.ReadByte();
                            item.IsDeleted = reader.ReadBool();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            StateChanged item = (StateChanged)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write((byte)item.NewReadState);
                            writer.Write(item.IsDeleted);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized deletions of a <see cref="NewsItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public sealed class NoLongerInFeed : NewsItemChanged
        {
            /// <summary>
            /// A standard constructor.
            /// </summary>
            /// <param name="id">The <see cref="NewsItem.Id"/> value.</param>
            /// <param name="versionUpdated">The <see cref="VersionedItem.VersionUpdated"/> value.</param>
            public NoLongerInFeed(Guid id, int versionUpdated)
            {
                this.Id = id;
                this.VersionUpdated = versionUpdated;
            }

            /// <summary>
            /// Helpful overload for debugging.
            /// </summary>
            /// <returns>A helpful string.</returns>
            public override string ToString()
            {
                return String.Format("NoLongerInFeed Id={0}", Id);
            }

            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private NoLongerInFeed()
            {
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Carries no fields of its own, so the stream holds only the VersionedItem
                // contents.
                TypeHandlers.RegisterTypeHandler<NoLongerInFeed>(
                    delegate(StreamingReader reader, Object o)
                        {
                            NoLongerInFeed item = new NoLongerInFeed();
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            NoLongerInFeed item = (NoLongerInFeed)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                        });
            }
        }

        /// <summary>
        /// Protected constructor so this class can't be directly instantiated.
        /// </summary>
        protected NewsItemChanged()
        {
        }
    }
}
