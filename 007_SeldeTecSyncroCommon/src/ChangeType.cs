namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// The kind of change applied to an item during synchronization.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// A new item has been added.
        /// </summary>
        Added,
        /// <summary>
        /// The item has been removed.
        /// </summary>
        Removed,
        /// <summary>
        /// The item has been changed.
        /// </summary>
        Changed,
        /// <summary>
        /// The item has been moved and so changed.
        /// </summary>
        Moved,
    }
}
