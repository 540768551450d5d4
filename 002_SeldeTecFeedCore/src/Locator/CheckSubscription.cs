/*
 * Callback type taking a SubscriptionNode and a direct flag, returning bool.
 */
namespace SeldeTec.FeedCore.Locator
{
	public delegate bool CheckSubscription(SeldeTec.FeedCore.NodeTree.SubscriptionNode subscriptionNode, bool direct);
}
