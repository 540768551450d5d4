using SeldeTec.Utility.Collections;

namespace SeldeTec.FeedCore.NodeTree
{
    public sealed partial class TaggedItemManager
    {
        #region handling tag list changes
        /// <summary>
        /// A tag leaving the default list is first taken off every tagged item.
        /// </summary>
        void _tags_PreDataChanged(object sender, EventingList<TagInfo>.EventInfo e)
        {
            if (e.Change == EventingList<TagInfo>.ChangeType.Removed)
            {
                foreach (TagInfo tagInfo in e.Items)
                {
                    ClearTagFromChildren(tagInfo.TagName);
                }
            }
        }

        /// <summary>
        /// Reports a change of the default tag list as a dirtied event with a TagsEventInfo.
        /// </summary>
        void _tags_DataChanged(object sender, EventingList<TagInfo>.EventInfo e)
        {
            OnFeedDirtied(true, new TagsEventInfo(e), this);
        }
        #endregion
    }
}
