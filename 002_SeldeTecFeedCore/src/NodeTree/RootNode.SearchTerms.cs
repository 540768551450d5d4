using SeldeTec.Utility.Collections;

namespace SeldeTec.FeedCore.NodeTree
{
    public sealed partial class RootNode
    {
        /// <summary>
        /// A change to the search terms dirties the root so it is synced; the list's EventInfo
        /// (kind of change and the terms) goes with it as the extra information.
        /// </summary>
        void _searchTerms_DataChanged(object sender, EventingList<SearchTerm>.EventInfo e)
        {
            this.OnFeedDirtied(true, e, this);
        }
    }
}
