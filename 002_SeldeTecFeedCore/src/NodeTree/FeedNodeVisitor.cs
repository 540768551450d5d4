/*
 * Walks the feed node tree by double dispatch. Each node's Visit(FeedNodeVisitor) calls the
 * visitor overload for its own type and then PostVisit. The visitor's folder, subscription and
 * tagged-item-manager overloads recurse into children by calling child.Visit(this). Each
 * type-specific overload first forwards to the overload for its base type, so a subscription is
 * handled as a SharableNode and then as a FeedNode before its news items are walked. A false
 * return is passed straight up through every enclosing loop, which ends the rest of the walk.
 * FeedNodeVisitorDelegate lets callers plug optional callbacks into these steps instead of
 * subclassing.
 */
using System;

namespace SeldeTec.FeedCore.NodeTree
{
    public class FeedNodeVisitor
    {
        /// <summary>
        /// Runs after the node's Visit overload whatever that returned, so for a container it comes
        /// after all of its children.
        /// </summary>
        public virtual void PostVisit(FeedNode node)
        {
            ; // nothing
        }

        /// <summary>
        /// A false return does more than skip children: every caller propagates it, so the whole
        /// traversal stops.
        /// </summary>
        public virtual Boolean Visit(FeedNode node)
        {
            return true; // do children
        }
        public virtual Boolean Visit(SharableNode node)
        {
            return this.Visit((FeedNode)node);
        }
        public virtual Boolean Visit(SubscriptionNode node)
        {
            // This goes through the virtual SharableNode overload, so a subclass override of that
            // overload also runs for subscriptions.
            if (!this.Visit((SharableNode)node)) return false;

            foreach (FeedNode child in node.NewsItems)
            {
                if (!child.Visit(this)) return false;
            }

            return true;
        }
        public virtual Boolean Visit(NewsFeedItemNode node)
        {
            return this.Visit((FeedNode)node);
        }

        public virtual Boolean Visit(FolderNode folder)
        {
            if (!this.Visit((SharableNode)folder)) return false;

            foreach (FeedNode node in folder.Children)
            {
                if (!node.Visit(this)) return false;
            }

            return true;
        }


        /// <summary>
        /// Unlike folders, the manager itself is not passed to a more general overload; only its
        /// children are visited.
        /// </summary>
        public virtual Boolean Visit(TaggedItemManager taggedItems)
        {
            foreach (TaggedItem node in taggedItems.Children)
            {
                if (!node.Visit(this)) return false;
            }

            return true;
        }


        public virtual Boolean Visit(TaggedItem node)
        {
            return this.Visit((NewsFeedItemNode)node);
        }
    }
    /// <summary>
    /// Each callback is optional, and a null one counts as true. For a folder, the folder callback
    /// runs first. base.Visit then reaches the sharable and feed-node callbacks through virtual
    /// calls, and after that the children.
    /// </summary>
    public class FeedNodeVisitorDelegate : FeedNodeVisitor
    {
        public delegate void PostVisitNode<NodeType>(NodeType node);
        public delegate bool VisitNode<NodeType>(NodeType node);

        public PostVisitNode<FeedNode> PostVisitFeedNode;
        public VisitNode<FeedNode> VisitFeedNode;
        public VisitNode<FolderNode> VisitFolderNode;
        public VisitNode<SharableNode> VisitSharableNode;
        public VisitNode<NewsFeedItemNode> VisitNewsFeedItemNode;
        public VisitNode<SubscriptionNode> VisitSubscriptionNode;
        public VisitNode<TaggedItemManager> VisitTaggedItems;
        public VisitNode<TaggedItem> VisitTaggedItem;

        public override void PostVisit(FeedNode node)
        {
            base.PostVisit(node);
            if (this.PostVisitFeedNode != null)
            {
                this.PostVisitFeedNode(node);
            }
        }

        public override bool Visit(FeedNode node)
        {
            if (!base.Visit(node))
                return false;

            return this.VisitFeedNode == null || this.VisitFeedNode(node);
        }

        public override bool Visit(FolderNode node)
        {
            bool ret =
                this.VisitFolderNode == null ||
                this.VisitFolderNode(node);

            if (ret)
            {
                ret = base.Visit(node);
            }

            return ret;
        }
        public override bool Visit(SharableNode node)
        {
            bool ret =
                this.VisitSharableNode == null ||
                this.VisitSharableNode(node);

            if (ret)
            {
                ret = base.Visit(node);
            }

            return ret;
        }

        public override bool Visit(NewsFeedItemNode node)
        {
            bool ret =
                this.VisitNewsFeedItemNode == null ||
                this.VisitNewsFeedItemNode(node);
            
            if (ret)
            {
                ret = base.Visit(node);
            }

            return ret;
        }

        public override bool Visit(SubscriptionNode node)
        {
            bool ret =
                this.VisitSubscriptionNode == null ||
                this.VisitSubscriptionNode(node);

            if (ret)
            {
                // News items are walked only when a callback exists that could see them. Otherwise
                // the subscription's children are skipped, although ret stays true.
                if (this.VisitNewsFeedItemNode != null ||
                    this.VisitFeedNode != null ||
                    this.VisitSharableNode != null)
                {
                    ret = base.Visit(node);
                }
            }

            return ret;
        }


        public override bool Visit(TaggedItemManager node)
        {
            bool ret =
                this.VisitTaggedItems == null ||
                this.VisitTaggedItems(node);

            if (ret)
            {
                ret = base.Visit(node);
            }

            return ret;
        }


        /// <summary>
        /// base is not called, so the feed-node and news-item callbacks never fire for tagged
        /// items.
        /// </summary>
        public override bool Visit(TaggedItem node)
        {
            bool ret =
                this.VisitTaggedItem == null ||
                this.VisitTaggedItem(node);

            return ret;
        }
    };
}
