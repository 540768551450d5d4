/*
 * Callback type that receives a SubscriptionDetails value and returns nothing.
 */
namespace SeldeTec.FeedCore.Locator
{
	public delegate void FoundSubscription(SubscriptionDetails details);
}
