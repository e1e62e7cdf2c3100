/*
 * Checks the recommendation flow from end to end: a type and its localized name are stored, and
 * two items are recommended with deadlines one day ahead and one day past. The item with the
 * future deadline is edited and read back. The configured task "DeleteDelayedRecommendedItems" is
 * then run once, and the item whose deadline has passed is gone while the other stays.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class RecommendationsTests
    {
        private class RecommendedPhoto : RecommendedItem
        {
        }

        [Fact]
        public void ItemsAndTypesAreStoredAndListedAndTheScheduledTaskDeletesDelayedItems()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            // The type ID and application ID are both 7001, and every item from Recommend uses the
            // same pair, so the listings below can filter on either one.
            RecommendationType type = new RecommendationType { TypeID = 7001, ApplicationID = 7001, Name = "Picks", Description = "" };
            provider.CreateUpdateDeleteRecommendationType(type, DataProviderAction.Create);
            provider.UpdateRecommendationTypeRes(7001, new Dictionary<string, string> { { "en-US", "Editors' picks" } });
            Assert.True(provider.IsRecommendationTypeIDExist(7001));
            Assert.Equal("Picks", provider.GetAllRecommendationType()[7001].Name);
            Assert.Equal("Editors' picks", provider.GetRecommendationTypeRes(7001, true)["en-US"]);

            RecommendedItem current = Recommend(1, DateTime.Now.AddDays(1));
            RecommendedItem delayed = Recommend(2, DateTime.Now.AddDays(-1));
            current.DisplayOrder = 5;
            current.SetExtendedAttribute("Cover", "a.jpg");
            RecommendedItems.UpdateRecommendedItem(current);

            RecommendedPhoto read = provider.GetRecommendedItem<RecommendedPhoto>(current.CommendID);
            Assert.Equal(new object[] { 1, "item 1", 5, "a.jpg" }, new object[] { read.ItemID, read.ItemName, read.DisplayOrder, read.GetString("Cover", null) });
            // The delayed item was created second and left at its default display order, yet it is
            // listed before current, which has DisplayOrder 5.
            Assert.Equal(new List<int> { delayed.CommendID, current.CommendID }, provider.GetRecommendedItemIDs(7001, 7001, null).GetAll());

            // Runs the task once, built from its configuration entry, rather than waiting for the
            // scheduler's interval.
            ConfiguredJobs.Run("DeleteDelayedRecommendedItems");
            // A null application filter still finds current, so only the type ID narrows this
            // listing.
            Assert.Equal(new List<int> { current.CommendID }, provider.GetRecommendedItemIDs(7001, null, null).GetAll());
            // Reading a deleted item returns null rather than throwing.
            Assert.Null(provider.GetRecommendedItem<RecommendedItem>(delayed.CommendID));
        }

        private static RecommendedItem Recommend(int itemID, DateTime deadline)
        {
            RecommendedItem item = new RecommendedItem { CommendTypeID = 7001, ApplicationID = 7001, ItemID = itemID, ItemName = "item " + itemID,
                CommenderUserID = 7001, Commender = "editor", AuthorUserID = 7002, Author = "author", Deadline = deadline };
            // Creating the item fills in its CommendID, which the test then uses to read, list and
            // compare it.
            RecommendedItems.CreateRecommendedItem(item);
            return item;
        }
    }
}
