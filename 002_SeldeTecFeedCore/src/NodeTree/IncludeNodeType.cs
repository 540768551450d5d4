/*
 * Bit flags for node kinds; All is 15, the other four combined.
 */
using System;
namespace SeldeTec.FeedCore.NodeTree
{
	[Flags]
	public enum IncludeNodeType
	{
		Folders = 1,
		Subscriptions = 2,
		NewsItems = 4,
		TaggedItems = 8,
		All = 15,
	}
}
