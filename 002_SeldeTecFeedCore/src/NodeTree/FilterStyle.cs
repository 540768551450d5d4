namespace SeldeTec.FeedCore.NodeTree
{
	/// <summary>
	/// Provides options to Include or Exclude search items that match the filter and/or tag.
	/// </summary>
	public enum FilterStyle
	{
		/// <summary>
		/// Include keeps matching items; Exclude removes them.
		/// </summary>
		Include,
		Exclude
	}
}
