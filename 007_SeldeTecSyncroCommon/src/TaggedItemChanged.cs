using System;
using System.Collections.Generic;
using System.IO;
using SeldeTec.Utility.Serialization.Streaming;
using Extensions=SeldeTec.Utility.Serialization.Streaming.StaticStreamSerializer;
namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// The base class for a <see cref="TaggedItem"/> that has been added or edited.
    /// </summary>
    public abstract class TaggedItemChanged : VersionedItem
    {
        /// <summary>
        /// Visitor pattern implementation.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Visit(ChangedItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// A class encapsulating an added tag.
        /// </summary>
        [AutoRegisterTypeHandler]
        public sealed class TagAdded : TaggedItemChanged
        {
            /// <summary>
            /// The name of the tag added.
            /// </summary>
            public String TagName;

            /// <summary>
            /// A standard constructor.
            /// </summary>
            /// <param name="tagName">The name of the tag added.</param>
            /// <param name="versionUpdated">The version updated.</param>
            public TagAdded(String tagName, int versionUpdated)
            {
                // A tag-level change refers to no tagged item, so Id is always empty and the tag
                // is named by TagName.
                this.Id = Guid.Empty;
                this.TagName = tagName;
                this.VersionUpdated = versionUpdated;
            }

            /// <summary>
            /// Helpful overload for debugging.
            /// </summary>
            /// <returns>A helpful string.</returns>
            public override string ToString()
            {
                return String.Format("Tag added Tag={0}", TagName);
            }

            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                // Calls the base visit first, so a visitor sees the change as a general
                // TaggedItemChanged and then as this specific type.
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private TagAdded()
            {
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Registered without a version number; layout is the VersionedItem contents
                // followed by the tag name.
                TypeHandlers.RegisterTypeHandler<TagAdded>(
                    delegate(StreamingReader reader, Object o)
                        {
                            TagAdded item = new TagAdded();
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            item.TagName = reader.Read<String>();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TagAdded item = (TagAdded)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write(item.TagName);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating a removed tag.
        /// </summary>
        [AutoRegisterTypeHandler]
        public sealed class TagRemoved : TaggedItemChanged
        {
            /// <summary>
            /// The name of the tag removed.
            /// </summary>
            public String TagName;

            /// <summary>
            /// A standard constructor.
            /// </summary>
            /// <param name="tagName">The name of the tag removed.</param>
            /// <param name="versionUpdated">The version updated.</param>
            public TagRemoved(String tagName, int versionUpdated)
            {
                // As with TagAdded, the tag is named by TagName and Id is always empty.
                this.Id = Guid.Empty;
                this.TagName = tagName;
                this.VersionUpdated = versionUpdated;
            }

            /// <summary>
            /// Helpful overload for debugging.
            /// </summary>
            /// <returns>A helpful string.</returns>
            public override string ToString()
            {
                return String.Format("Tag removed Tag={0}", TagName);
            }

            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private TagRemoved()
            {
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Same layout as TagAdded: VersionedItem contents, then the tag name.
                TypeHandlers.RegisterTypeHandler<TagRemoved>(
                    delegate(StreamingReader reader, Object o)
                        {
                            TagRemoved item = new TagRemoved();
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            item.TagName = reader.Read<String>();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TagRemoved item = (TagRemoved)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write(item.TagName);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized changes to a <see cref="TaggedItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public abstract class TaggedItemDetails : TaggedItemChanged
        {
            /// <summary>
            /// The new read state of the item.
            /// </summary>
            public NewsItemChanged.State ReadState;
            /// <summary>
            /// The title of the tagged item.
            /// </summary>
            public String Title;
            /// <summary>
            /// The description of the item.
            /// </summary>
            public String Description;
            /// <summary>
            /// The category of the item.
            /// </summary>
            public String Category;
            /// <summary>
            /// The title of the original subscription.
            /// </summary>
            public String SubscriptionTitle = null;
            /// <summary>
            /// The original web link of the subscription if there was one available.
            /// </summary>
            public Uri SubscriptionWebsiteLink = null;
            /// <summary>
            /// The original link to the article as specified by the feed, if it was provided.
            /// </summary>
            public Uri ArticleWebsiteLink = null;
            /// <summary>
            /// If the feed provided a publication date, it is set here.
            /// </summary>
            public DateTime? PublicationDate;
            /// <summary>
            /// All the tags in the item.
            /// </summary>
            public List<String> Tags;
            /// <summary>
            /// Free text comment the user made about the tagged item.
            /// </summary>
            public String Comment;
            /// <summary>
            /// The ID of any sharing done on the community.
            /// </summary>
            public int? CommunityPostId;

            /// <summary>
            /// Reads the version 1 layout into the object passed in; it never creates an instance,
            /// so the caller must supply one of a concrete subclass.
            /// </summary>
            private static object ReadVersion1(StreamingReader reader, Object o)
            {
                TaggedItemDetails item = (TaggedItemDetails)o;
                reader.ReadIntoObjectContents<VersionedItem>(item);
                item.ReadState = (NewsItemChanged.State)reader.ReadByte();
                item.Title = reader.Read<String>();
                item.Description = reader.Read<String>();
                item.Category = reader.Read<String>();
                item.SubscriptionTitle = reader.Read<String>();
                item.SubscriptionWebsiteLink = reader.Read<Uri>();
                item.ArticleWebsiteLink = reader.Read<Uri>();
                item.Tags = reader.Read<List<String>>();
                // Publication date is read after Tags, matching where the writer puts it, not
                // where the field is declared.
                item.PublicationDate = reader.Read<DateTime?>();
                return item;
            }
            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Version 1 is registered for reading only, with no writer, so streams in the
                // older layout can still be read while new data is always written in the version 2
                // layout.
                TypeHandlers.RegisterTypeHandler<TaggedItemDetails>(1,
                    ReadVersion1,
                    null);
                // Version 2 is the version 1 layout with the comment and community post id
                // appended; any further field must likewise be added at the end under a new
                // version.
                TypeHandlers.RegisterTypeHandler<TaggedItemDetails>(2,
                    delegate(StreamingReader reader, Object o)
                        {
                            // Reusing ReadVersion1 keeps the shared prefix identical between the
                            // two versions.
                            TaggedItemDetails item = (TaggedItemDetails)ReadVersion1(reader, o);
                            item.Comment = reader.Read<String>();
                            item.CommunityPostId = reader.Read<int?>();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemDetails item = (TaggedItemDetails)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write((byte)item.ReadState);
                            writer.Write(item.Title);
                            writer.Write(item.Description);
                            writer.Write(item.Category);
                            writer.Write(item.SubscriptionTitle);
                            writer.Write(item.SubscriptionWebsiteLink);
                            writer.Write(item.ArticleWebsiteLink);
                            writer.Write(item.Tags);
                            writer.Write(item.PublicationDate);
                            writer.Write(item.Comment);
                            writer.Write(item.CommunityPostId);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized added changes to a <see cref="TaggedItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public class TaggedItemAdded : TaggedItemDetails
        {
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Helpful overload for debugging.
            /// </summary>
            /// <returns>A helpful string.</returns>
            public override string ToString()
            {
                return String.Format("Tagged Item Added: {0}, '{1}'", Id, Title);
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                TypeHandlers.RegisterTypeHandler<TaggedItemAdded>(1,
                    delegate(StreamingReader reader, Object o)
                        {
                            // Creates its own instance when none is passed in, then hands it to
                            // the abstract base handler, which needs an existing object.
                            TaggedItemAdded item = (o == null) ? new TaggedItemAdded() : (TaggedItemAdded)o;
                            // The TaggedItemDetails contents, including the VersionedItem part,
                            // are read into this instance; this class adds no fields.
                            reader.ReadIntoObjectContents<TaggedItemDetails>(item);
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemAdded item = (TaggedItemAdded)o;
                            writer.WriteObjectContents<TaggedItemDetails>(item);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized edit changes to a <see cref="TaggedItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public class TaggedItemEdited : TaggedItemDetails
        {
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                TypeHandlers.RegisterTypeHandler<TaggedItemEdited>(1,
                    delegate(StreamingReader reader, Object o)
                        {
                            // Same pattern as TaggedItemAdded: supply an instance, then let the
                            // base handler fill it.
                            TaggedItemEdited item = (o == null) ? new TaggedItemEdited() : (TaggedItemEdited)o;
                            reader.ReadIntoObjectContents<TaggedItemDetails>(item);
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemEdited item = (TaggedItemEdited)o;
                            writer.WriteObjectContents<TaggedItemDetails>(item);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized tag additions of a <see cref="TaggedItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public class TaggedItemTagsAdded : TaggedItemChanged
        {
            /// <summary>
            /// The names of the tags to be added.
            /// </summary>
            public String[] TagNames;

            /// <summary>
            /// A standard constructor.
            /// </summary>
            /// <param name="id">The ID of the tagged item.</param>
            /// <param name="versionUpdated">The version updated.</param>
            /// <param name="tagNames">The name of the tags added.</param>
            public TaggedItemTagsAdded(Guid id, int versionUpdated, String[] tagNames)
            {
                this.Id = id;
                this.TagNames = tagNames;
                this.VersionUpdated = versionUpdated;
            }
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }
            /// <summary>
            /// Helpful overload for debugging.
            /// </summary>
            /// <returns>A helpful string.</returns>
            public override string ToString()
            {
                // Joins the names with commas, for example "a,b,c"; an empty array gives an empty
                // list between the quotes.
                String tags = String.Empty;
                foreach (String tag in TagNames)
                {
                    if (tags != String.Empty)
                        tags += ",";
                    tags += tag;
                }
                return String.Format("Tagged Item {0} Tags Added: '{1}'", Id, tags);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private TaggedItemTagsAdded()
            {
            }

            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Layout is VersionedItem contents, then an int count, then that many strings.
                TypeHandlers.RegisterTypeHandler<TaggedItemTagsAdded>(1,
                    delegate(StreamingReader reader, Object o)
                        {
                            TaggedItemTagsAdded item = (o == null) ? new TaggedItemTagsAdded() : (TaggedItemTagsAdded)o;
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            int count = reader.ReadInt();
                            // A negative count can only come from bad data and is rejected before
                            // any list is built; a count of zero gives an empty array.
                            if (count < 0)
                                throw new InvalidDataException("Invalid tag count.");
                            List<String> tagNames = new List<String>();
                            for (int index = 0; index < count; ++index)
                            {
                                tagNames.Add(reader.Read<String>());
                            }
                            item.TagNames = tagNames.ToArray();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemTagsAdded item = (TaggedItemTagsAdded)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            // The writer relies on TagNames being set; the length written here is
                            // the count the reader checks.
                            writer.Write(item.TagNames.Length);
                            for (int index = 0; index < item.TagNames.Length; ++index)
                            {
                                writer.Write(item.TagNames[index]);
                            }
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized tag removal of a <see cref="TaggedItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public class TaggedItemTagsRemoved : TaggedItemChanged
        {
            /// <summary>
            /// The names of the tags to be deleted.
            /// </summary>
            public String[] TagNames;

            /// <summary>
            /// A standard constructor.
            /// </summary>
            /// <param name="id">The ID of the tagged item.</param>
            /// <param name="versionUpdated">The version updated.</param>
            /// <param name="tagNames">The names of the tags removed.</param>
            public TaggedItemTagsRemoved(Guid id, int versionUpdated, String[] tagNames)
            {
                this.Id = id;
                this.VersionUpdated = versionUpdated;
                this.TagNames = tagNames;
            }
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private TaggedItemTagsRemoved()
            {
            }
            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                TypeHandlers.RegisterTypeHandler<TaggedItemTagsRemoved>(1,
                    delegate(StreamingReader reader, Object o)
                        {
                            TaggedItemTagsRemoved item = (o == null) ? new TaggedItemTagsRemoved() : (TaggedItemTagsRemoved)o;
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            int count = reader.ReadInt();
                            // Same negative-count check as TaggedItemTagsAdded; the two layouts
                            // must stay identical.
                            if (count < 0)
                                throw new InvalidDataException("Invalid tag count.");
                            List<String> tagNames = new List<String>();
                            for (int index = 0; index < count; ++index)
                            {
                                tagNames.Add(reader.Read<String>());
                            }
                            item.TagNames = tagNames.ToArray();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemTagsRemoved item = (TaggedItemTagsRemoved)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write(item.TagNames.Length);
                            for (int index = 0; index < item.TagNames.Length; ++index)
                            {
                                writer.Write(item.TagNames[index]);
                            }
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized removal of a <see cref="TaggedItem"/>.
        /// </summary>
        [AutoRegisterTypeHandler]
        public class TaggedItemRemoved : TaggedItemChanged
        {
            /// <summary>
            /// The tag name carried with the removal.
            /// </summary>
            public String TagName;

            /// <summary>
            /// A constructor for items removed.
            /// </summary>
            /// <param name="id">The ID of the tagged item.</param>
            public TaggedItemRemoved(Guid id)
            {
                // The constructor leaves TagName null, which is still written to the stream.
                this.Id = id;
            }
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private TaggedItemRemoved()
            {
            }
            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                // Layout is VersionedItem contents followed by the tag name.
                TypeHandlers.RegisterTypeHandler<TaggedItemRemoved>(1,
                    delegate(StreamingReader reader, Object o)
                        {
                            TaggedItemRemoved item = (o == null) ? new TaggedItemRemoved() : (TaggedItemRemoved)o;
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            item.TagName = reader.Read<String>();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemRemoved item = (TaggedItemRemoved)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write(item.TagName);
                        });
            }
        }

        /// <summary>
        /// A class encapsulating recognized tagged item being posted to the community.
        /// </summary>
        [AutoRegisterTypeHandler]
        public class TaggedItemPosted : TaggedItemChanged
        {
            /// <summary>
            /// The blog entry that may have been initiated by the post.
            /// </summary>
            public int BlogEntryId;

            /// <summary>
            /// A constructor for items posted.
            /// </summary>
            /// <param name="id">The ID of the tagged item.</param>
            public TaggedItemPosted(Guid id)
            {
                this.Id = id;
            }
            /// <summary>
            /// Visitor pattern implementation.
            /// </summary>
            /// <param name="visitor">The visitor.</param>
            public override void Visit(ChangedItemVisitor visitor)
            {
                base.Visit(visitor);
                visitor.Visit(this);
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            private TaggedItemPosted()
            {
            }
            /// <summary>
            /// Registers the stream type handlers for this type; called through the AutoRegister attribute.
            /// </summary>
            static void RegisterTypeHandler()
            {
                TypeHandlers.RegisterTypeHandler<TaggedItemPosted>(1,
                    delegate(StreamingReader reader, Object o)
                        {
                            TaggedItemPosted item = (o == null) ? new TaggedItemPosted() : (TaggedItemPosted)o;
                            reader.ReadIntoObjectContents<VersionedItem>(item);
                            // BlogEntryId is a plain int after the VersionedItem contents; the
                            // writer must emit it in the same place.
                            item.BlogEntryId = reader.ReadInt();
                            return item;
                        },
                    delegate(StreamingWriter writer, Object o)
                        {
                            TaggedItemPosted item = (TaggedItemPosted)o;
                            writer.WriteObjectContents<VersionedItem>(item);
                            writer.Write(item.BlogEntryId);
                        });
            }
        }
    }
}
