/*
 * Priority levels Auto through Low numbered 0 to 3, plus a byte-backed boost direction.
 */
using System.Resources;

namespace SeldeTec.FeedCore.NodeTree
{
	public enum Priority
	{
		Auto = 0,
		High = 1,
		Medium = 2,
		Low = 3,
	}
	
	public enum PriorityBoostDirection : byte
	{
		UpHigh,
		DownLow,
	}
}
