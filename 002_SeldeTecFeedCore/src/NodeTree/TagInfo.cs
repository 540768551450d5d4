using System;
using SeldeTec.Utility.Serialization.Streaming;
namespace SeldeTec.FeedCore.NodeTree
{
    /// <summary>
    /// This class is more of a local cache of community stuff.  Note we
    /// don't really need to store communityId here because this is stored on
    /// a user's local computer and won't be passed around the community.
    /// </summary>
    [AutoRegisterTypeHandler]
    public sealed class TagInfo
    {
        /// <summary>
        /// Event data carrying the tag that changed.
        /// </summary>
        public class TagInfoEventArgs : EventArgs
        {
            public readonly TagInfo TagInfo;
            internal TagInfoEventArgs(TagInfo tagInfo) { this.TagInfo = tagInfo; }
        }
        public delegate void TagInfoChangedHandler(object sender, TagInfoEventArgs eventArgs);

        /// <summary>
        /// This variable is null unless someone is listening for events (for speed reasons.)
        /// </summary>
        private static TagInfoChangedHandler _tagInfoChanged;

        private const Int32 _version =
            1;

        /// <summary>
        /// Tag text
        /// </summary>
        private String _tagName;

        /// <summary>
        /// Integer that goes up with each change to the tag, used for syncing.
        /// </summary>
        private Int32 _syncVersion = -1;

        public TagInfo()
        {
        }

        public TagInfo(String tagName)
        {
            this._tagName = tagName;
        }

        public TagInfo(String tagName, Int32 syncVersion)
            : this(tagName)
        {
            this.SyncVersion = syncVersion;
        }

        public override string ToString()
        {
            // Returns null for a tag built with the parameterless constructor and not yet read
            // from a stream.
            return this.TagName;
        }

        public string TagName
        {
            // There is no setter; the name is fixed after construction or loading.
            get
            {
                return _tagName;
            }
        }

        public Int32 SyncVersion
        {
            get { return this._syncVersion; }
            set { this._syncVersion = value; this.RaiseChanged(); }
        }

        /// <summary>
        /// This event is fired if any tag is changed.
        /// </summary>
        public static event TagInfoChangedHandler Changed
        {
            add
            {
                // Handlers are static, so a subscriber hears about every TagInfo instance and
                // stays referenced until removed.
                TagInfo._tagInfoChanged += value;
            }
            remove
            {
                TagInfo._tagInfoChanged -= value;
            }
        }

        /// <summary>
        /// This function informs listenters of any tag that is changed.
        /// </summary>
        private void RaiseChanged()
        {
            // Checked for null so nothing is raised when no one subscribes.
            if (TagInfo._tagInfoChanged != null)
            {
                TagInfo._tagInfoChanged(this, new TagInfoEventArgs(this));
            }
        }

        /// <summary>
        /// Called to register the StreamingReader handlers for TagInfo.
        /// </summary>
        private static void RegisterTypeHandler()
        {
            // Only version 1 exists; the reader and writer both use the order name, then sync
            // version.
            TypeHandlers.RegisterTypeHandler<TagInfo>(1, delegate(StreamingReader reader, object o)
            {
                TagInfo ret = (o == null) ? new TagInfo() : (TagInfo)o;
                // Fields are assigned directly, so loading raises no Changed event.
                ret._tagName = reader.Read<String>();
                ret._syncVersion = reader.ReadInt();
                return ret;
            }, delegate(StreamingWriter writer, object o)
            {
                TagInfo ti = (TagInfo)o;
                writer.Write<String>(ti.TagName);
                writer.Write(ti.SyncVersion);
            });
        }

    }
}
