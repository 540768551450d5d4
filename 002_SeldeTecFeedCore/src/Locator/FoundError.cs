/*
 * Callback type that receives an ErrorDetails value and returns nothing.
 */
namespace SeldeTec.FeedCore.Locator
{
	public delegate void FoundError(ErrorDetails details);
}
