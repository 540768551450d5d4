/*
 * Serves the sync record tests as a fixture. AllKinds builds the records, RoundTrip passes each
 * through StreamingWriter and StreamingReader with SyncroIdentityPolicy, and AssertFieldsEqual
 * compares the original with the copy by reflection, so a field that does not survive shows up
 * with its path. Numbers and identifiers in each record are derived from its index n, so a value
 * read into the wrong field differs from the one expected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SeldeTec.Utility.Serialization.Streaming;
using Xunit;

namespace SeldeTec.Syncro.Common.Tests
{
	/// <summary>
	/// One record of each change kind that SyncroIdentityPolicy maps, every field set to a value
	/// other than its default, and a field-by-field comparison.
	/// </summary>
	internal static class Records
	{
		/// <summary>
		/// Writes and reads back a value with the sync identity policy, as the client and server
		/// exchange it, and asserts that every byte written was read.
		/// </summary>
		internal static T RoundTrip<T>(T value)
		{
			MemoryStream stream = new MemoryStream();
			new StreamingWriter(stream, SyncroIdentityPolicy.Instance).Write(value);
			stream.Position = 0;
			T read = new StreamingReader(stream, SyncroIdentityPolicy.Instance).Read<T>();
			Assert.Equal(stream.Length, stream.Position);
			return read;
		}

		/// <summary>
		/// Only the first integer part varies, so G(2) and G(21) differ and each n gives its own
		/// Guid.
		/// </summary>
		internal static Guid G(int n)
		{
			return new Guid(n, 1, 2, new byte[] { 3, 4, 5, 6, 7, 8, 9, 10 });
		}

		/// <summary>
		/// Record k uses Id G(k) and VersionUpdated 100 + k, with links G(k*10+1) and G(k*10+2)
		/// where it has them; FolderChanged, for example, gets 2, 102, 21 and 22.
		/// </summary>
		internal static List<VersionedItem> AllKinds()
		{
			return new List<VersionedItem>
			{
				new NewsItemChanged.StateChanged(G(1), NewsItemChanged.State.Updated, true, 101),
				new FolderChanged { Id = G(2), VersionUpdated = 102, ParentNode = G(21), NextSibling = G(22), ChangeType = ChangeType.Moved, Title = "Folder" },
				Subscription(new SubscriptionChanged(), 3),
				new TreeItemMoved { Id = G(6), VersionUpdated = 106, NewParentNode = G(61), NewNextSibling = G(62) },
				new NewsItemChanged.NoLongerInFeed(G(7), 107),
				new TaggedItemChanged.TagAdded("added", 108),
				Details(new TaggedItemChanged.TaggedItemAdded(), 9),
				Details(new TaggedItemChanged.TaggedItemEdited(), 10),
				new TaggedItemChanged.TaggedItemTagsRemoved(G(11), 111, new[] { "x", "y" }),
				new TaggedItemChanged.TagRemoved("removed", 112),
				new TaggedItemChanged.TaggedItemTagsAdded(G(13), 113, new[] { "z" }),
				new TaggedItemChanged.TaggedItemRemoved(G(14)) { VersionUpdated = 114, TagName = "gone" },
				new TaggedItemChanged.TaggedItemPosted(G(15)) { VersionUpdated = 115, BlogEntryId = 42 },
				V2(),
				new PriorityAddEditSearchTerm { Id = G(17), VersionUpdated = 117, Context = Context.Edit, SearchTerm = "term", BoostDirection = -1 },
				new PriorityRemoveSearchTerm { Id = G(19), VersionUpdated = 119 },
				new PriorityStateChanged { Id = G(20), VersionUpdated = 120, AccumulatedPointsLocal = 5, AccumulatedPointsServer = 6, ArticlesPublished = 7 },
			};
		}

		internal static SubscriptionChangedV2 V2()
		{
			// The V2 fields are set to non-default numbers and a filter string, so that each one
			// must be written to come back.
			SubscriptionChangedV2 item = Subscription(new SubscriptionChangedV2(), 16);
			item.ContentDisplayStyle = 2;
			item.UserPrioritySetting = 3;
			item.IncludeFilterExpression = "Title != null";
			item.FilterStyle = 4;
			return item;
		}

		/// <summary>
		/// Fills the fields shared by SubscriptionChanged and SubscriptionChangedV2; n = 3 gives Id
		/// G(3), version 103, parent G(31) and sibling G(32). The accented description tests text
		/// encoding, and the relative WebSiteLink tests that relative URIs survive.
		/// </summary>
		private static T Subscription<T>(T item, int n) where T : SubscriptionChanged
		{
			item.Id = G(n);
			item.VersionUpdated = 100 + n;
			item.ParentNode = G(n * 10 + 1);
			item.NextSibling = G(n * 10 + 2);
			item.ChangeType = ChangeType.Changed;
			item.Title = "Subscription " + n;
			item.Description = "Déscription ü " + n;
			item.XmlLink = new Uri("http://127.0.0.1/feed" + n + ".xml");
			item.WebSiteLink = new Uri("/relative/" + n, UriKind.Relative);
			return item;
		}

		/// <summary>
		/// n is also the day of the month, so it must be a valid day in March. The Local kind makes
		/// the comparison check that Kind round-trips.
		/// </summary>
		private static T Details<T>(T item, int n) where T : TaggedItemChanged.TaggedItemDetails
		{
			item.Id = G(n);
			item.VersionUpdated = 100 + n;
			item.ReadState = NewsItemChanged.State.Updated;
			item.Title = "Title " + n;
			item.Description = "Description " + n;
			item.Category = "Category " + n;
			item.SubscriptionTitle = "Subscription " + n;
			item.SubscriptionWebsiteLink = new Uri("http://127.0.0.1/site" + n);
			item.ArticleWebsiteLink = new Uri("http://127.0.0.1/article" + n);
			item.PublicationDate = new DateTime(2009, 3, n, 10, 20, 30, DateTimeKind.Local);
			item.Tags = new List<string> { "one", "two" };
			item.Comment = "Comment " + n;
			item.CommunityPostId = 900 + n;
			return item;
		}

		/// <summary>
		/// Asserts that both objects are of the same type and that every field, declared in the
		/// type or its bases, public or private, is equal; lists and arrays are compared item by
		/// item.
		/// </summary>
		internal static void AssertFieldsEqual(object expected, object actual, string path = "")
		{
			// Nulls are handled before GetType; two nulls pass.
			if (expected == null || actual == null)
			{
				Assert.True(expected == actual, path + ": " + expected + " <> " + actual);
				return;
			}
			Type type = expected.GetType();
			Assert.True(type == actual.GetType(), path + ": " + type + " <> " + actual.GetType());
			if (type.IsPrimitive || type.IsEnum || expected is string || expected is Guid || expected is Uri)
			{
				Assert.True(expected.Equals(actual), path + ": " + expected + " <> " + actual);
			}
			else if (expected is DateTime)
			{
				// Ticks and Kind are compared separately because DateTime equality compares ticks
				// only.
				Assert.Equal(((DateTime)expected).Ticks, ((DateTime)actual).Ticks);
				Assert.Equal(((DateTime)expected).Kind, ((DateTime)actual).Kind);
			}
			else if (expected is IList)
			{
				// IList covers both arrays and List<T>; each element's index is added to the path.
				IList e = (IList)expected, a = (IList)actual;
				Assert.True(e.Count == a.Count, path + ": count");
				for (int i = 0; i < e.Count; i++)
					AssertFieldsEqual(e[i], a[i], path + "[" + i + "]");
			}
			else
			{
				// Walking each type up to object with DeclaredOnly visits every level's fields
				// once, including private base fields that GetFields on the derived type would not
				// return; failures report paths such as .Tags[1].
				for (Type t = type; t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						AssertFieldsEqual(field.GetValue(expected), field.GetValue(actual), path + "." + field.Name);
				}
			}
		}
	}
}
