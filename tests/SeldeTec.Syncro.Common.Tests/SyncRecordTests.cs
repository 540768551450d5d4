/*
 * Checks the change records the way the sync client and server use them: a SyncRequest and a
 * SyncResponse holding the records from Records.AllKinds must come back from Records.RoundTrip
 * field for field, a ChangedItemVisitorDelegate must route each record to its own handler, and
 * ToV1 must turn a V2 subscription record into a SubscriptionChanged.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace SeldeTec.Syncro.Common.Tests
{
	/// <summary>
	/// The jobs of the change records as the sync client and server use them.
	/// </summary>
	public class SyncRecordTests
	{
		[Fact]
		public void SyncRequestRoundTripsEveryChangeKind()
		{
			// Every field gets a non-default value, such as version 77 and the hash Records.G(99),
			// so a field the round trip drops or mixes up fails the field-by-field comparison.
			SyncRequest request = new SyncRequest
			{
				Username = "user@example.org",
				PasswordHash = Records.G(99),
				ChangeList = new ChangeList { Version = 77, ChangedItems = Records.AllKinds() },
			};
			Records.AssertFieldsEqual(request, Records.RoundTrip(request));
		}

		[Fact]
		public void SyncResponseRoundTripsEveryChangeKind()
		{
			SyncResponse response = new SyncResponse
			{
				ChangeList = new ChangeList { Version = 78, ChangedItems = Records.AllKinds() },
				ErrorMessage = "Subscription expired",
				FullSync = true,
				ExpiryDate = new DateTime(2010, 1, 31, 0, 0, 0, DateTimeKind.Utc),
			};
			Records.AssertFieldsEqual(response, Records.RoundTrip(response));
		}

		[Fact]
		public void VisitorDispatchesEachKindToItsOwnMethod()
		{
			List<string> visited = new List<string>();
			// The loop below expects each record's type name as its label, so the labels must
			// match those names: VisitTaggedItemTagAdded adds "TaggedItemTagsAdded" because the
			// record type is TaggedItemTagsAdded.
			ChangedItemVisitorDelegate visitor = new ChangedItemVisitorDelegate
			{
				VisitNewsItemNoLongerInFeed = n => visited.Add("NoLongerInFeed"),
				VisitNewsItemStateChanged = n => visited.Add("StateChanged"),
				VisitSubscriptionChanged = n => visited.Add("SubscriptionChanged"),
				VisitSubscriptionChangedV2 = n => visited.Add("SubscriptionChangedV2"),
				VisitFolderChanged = n => visited.Add("FolderChanged"),
				VisitTreeItemMoved = n => visited.Add("TreeItemMoved"),
				VisitTaggedItemChanged = n => visited.Add("TaggedItemChanged"),
				VisitTagAdded = n => visited.Add("TagAdded"),
				VisitTagRemoved = n => visited.Add("TagRemoved"),
				VisitTaggedItemAdded = n => visited.Add("TaggedItemAdded"),
				VisitTaggedItemEdited = n => visited.Add("TaggedItemEdited"),
				VisitTaggedItemTagAdded = n => visited.Add("TaggedItemTagsAdded"),
				VisitTaggedItemTagRemoved = n => visited.Add("TaggedItemTagsRemoved"),
				VisitTaggedItemRemoved = n => visited.Add("TaggedItemRemoved"),
				VisitTaggedItemPosted = n => visited.Add("TaggedItemPosted"),
				VisitPriorityStateChanged = n => visited.Add("PriorityStateChanged"),
				VisitPriorityAddEditSearchTerm = n => visited.Add("PriorityAddEditSearchTerm"),
				VisitPriorityRemoveSearchTerm = n => visited.Add("PriorityRemoveSearchTerm"),
			};
			foreach (VersionedItem item in Records.AllKinds())
			{
				// Cleared for each record so every assertion sees only the visits of one record.
				visited.Clear();
				item.Visit(visitor);
				// A tagged record is seen as a general TaggedItemChanged first, then as its own kind.
				string[] expected = item is TaggedItemChanged
					? new[] { "TaggedItemChanged", item.GetType().Name }
					: new[] { item.GetType().Name };
				Assert.Equal(expected, visited);
			}

			// Without a V2 handler a V2 record goes to the V1 handler, once.
			visitor.VisitSubscriptionChangedV2 = null;
			visited.Clear();
			Records.V2().Visit(visitor);
			Assert.Equal(new[] { "SubscriptionChanged" }, visited);
		}

		[Fact]
		public void ToV1CopiesTheV1Fields()
		{
			SubscriptionChangedV2 v2 = Records.V2();
			// The expected record takes v2's own values for the nine fields listed and leaves
			// everything else at its defaults, so the result of ToV1 must match it exactly.
			SubscriptionChanged expected = new SubscriptionChanged
			{
				Id = v2.Id,
				VersionUpdated = v2.VersionUpdated,
				ParentNode = v2.ParentNode,
				NextSibling = v2.NextSibling,
				ChangeType = v2.ChangeType,
				Title = v2.Title,
				Description = v2.Description,
				XmlLink = v2.XmlLink,
				WebSiteLink = v2.WebSiteLink,
			};
			Records.AssertFieldsEqual(expected, v2.ToV1());
		}
	}
}
