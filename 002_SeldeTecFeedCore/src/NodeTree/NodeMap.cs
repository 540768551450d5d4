/*
 * Builds lookup tables keyed by Id by walking the root node and then its tagged-item manager with
 * one visitor. The includeWhat flags choose which of the four node tables are filled, and each
 * table keeps the last node seen for a given Id. The tag table is filled from the manager's Tags
 * by TagName regardless of the flags, and the manager itself is kept alongside the tables.
 */
using System;
using System.Collections.Generic;

namespace SeldeTec.FeedCore.NodeTree
{
    public class NodeMap
    {
        public readonly TaggedItemManager TaggedItemsManager;
        public readonly Dictionary<Guid, NewsFeedItemNode> NewsItems = new Dictionary<Guid, NewsFeedItemNode>();
        public readonly Dictionary<Guid, SubscriptionNode> Subscriptions = new Dictionary<Guid, SubscriptionNode>();
        public readonly Dictionary<Guid, FolderNode> Folders = new Dictionary<Guid, FolderNode>();
        public readonly Dictionary<Guid, TaggedItem> TaggedItems = new Dictionary<Guid, TaggedItem>();
        public readonly Dictionary<string, TagInfo> Tags = new Dictionary<string, TagInfo>();
        public NodeMap(RootNode rootNode, IncludeNodeType includeWhat)
        {
            FeedNodeVisitorDelegate vis = new FeedNodeVisitorDelegate();
            // Each callback returns true whether or not its flag let the node be recorded.
            vis.VisitNewsFeedItemNode = delegate(NewsFeedItemNode item)
            {
                if ((includeWhat & IncludeNodeType.NewsItems) != 0)
                    NewsItems[item.Id] = item;
                return true;
            };
            vis.VisitFolderNode = delegate(FolderNode item)
            {
                if ((includeWhat & IncludeNodeType.Folders) != 0)
                    Folders[item.Id] = item;
                return true;
            };
            vis.VisitSubscriptionNode = delegate(SubscriptionNode item)
            {
                if ((includeWhat & IncludeNodeType.Subscriptions) != 0)
                    Subscriptions[item.Id] = item;
                return true;
            };
            vis.VisitTaggedItem = delegate(TaggedItem item)
            {
                if ((includeWhat & IncludeNodeType.TaggedItems) != 0)
                    TaggedItems[item.Id] = item;
                return true;
            };
            rootNode.Visit(vis);
            // The tagged-item manager is walked as a separate step with the same visitor, so
            // TaggedItems is filled from it.
            rootNode.TaggedItems.Visit(vis);
            this.TaggedItemsManager = rootNode.TaggedItems;
            foreach (TagInfo tagInfo in this.TaggedItemsManager.Tags)
            {
                Tags[tagInfo.TagName] = tagInfo;
            }
        }
    }
}
