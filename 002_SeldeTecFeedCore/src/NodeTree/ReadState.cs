/*
 * Three read states with fixed values: Unread 0, Read 1, Updated 2.
 */
namespace SeldeTec.FeedCore.NodeTree
{
	public enum ReadState
	{
		Unread = 0,
		Read = 1,
		Updated = 2,
	}
}
