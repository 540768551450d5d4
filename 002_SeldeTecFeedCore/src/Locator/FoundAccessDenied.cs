/*
 * Callback type that takes no arguments and returns nothing.
 */
namespace SeldeTec.FeedCore.Locator
{
	public delegate void FoundAccessDenied();
}
