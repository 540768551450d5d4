namespace SeldeTec.Syncro.Common
{
    /// <summary>
    /// The context an item was edited in.
    /// </summary>
    public enum Context
    {   /// <summary>
        /// The item was added.
        /// </summary>
        Add,
        /// <summary>
        /// The item was edited.
        /// </summary>
        Edit
    };
}
