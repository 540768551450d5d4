/*
 * Holds a Guid identifier and a FolderNode of feed items as plain get/set properties, with no
 * validation.
 */
using System;
using SeldeTec.FeedCore.NodeTree;

namespace SeldeTec.FeedCore
{
	public class UserProfile
	{
		private FolderNode _feedItems;

		private Guid _id;

		public Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public FolderNode FeedItems
		{
			get
			{
				return _feedItems;
			}
			set
			{
				_feedItems = value;
			}
		}
	}
}
