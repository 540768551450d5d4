using System;

namespace SeldeTec.FeedCore.NodeTree
{
    /// <summary>
    /// Thrown when a shared node is put into a folder that is not shared.
    /// </summary>
    public class NonSharingFoldersCannotContainSharableItems : InvalidOperationException
    {
        public NonSharingFoldersCannotContainSharableItems()
            : base("A folder that is not shared cannot contain shared items.")
        {
        }
    }
}
