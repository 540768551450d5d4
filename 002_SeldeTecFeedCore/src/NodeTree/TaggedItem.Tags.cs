using SeldeTec.Utility.Collections;

namespace SeldeTec.FeedCore.NodeTree
{
    public partial class TaggedItem
    {
        /// <summary>
        /// Reports the tags added to or removed from this item as a dirtied event whose extra
        /// information is a TagsAdded or TagsRemoved naming them.
        /// </summary>
        void _tags_DataChanged(object sender, EventingList<string>.EventInfo e)
        {
            if (e.Change == EventingList<string>.ChangeType.Added)
            {
                this.OnFeedDirtied(true, new TagsAdded(e.Items), this);
            }
            else
            {
                this.OnFeedDirtied(true, new TagsRemoved(e.Items), this);
            }
        }
    }
}
