namespace SeldeTec.FeedCore.NodeTree
{
	/// <summary>
	/// Controls how the content is displayed
	/// </summary>
	public enum ContentDisplayStyle
	{
		/// <summary>
		/// The content will be displayed based on what is in the channel item.
		/// </summary>
		AutoDetect,
		/// <summary>
		/// The content will be displayed based on only what is in the channel item and in 
		/// the style of a news article. 
		/// </summary>
		ArticleOnly,
		/// <summary>
		/// The content will be display as the website would be seen. In this option 
		/// the app will direct the browser control to load the link from the channel 
		/// item.
		/// </summary>
		WebsiteVersion,
	}
}
