/*
 * Tests convertible gifts. Recording an exchange logs it, adds to the gift's ExchangedCount and
 * adds system trade points. The test also checks that gifts list and sort for admins and buyers,
 * and that exchange applications go from creation through settlement to deletion. Subjects such as
 * "Mug 7400" and "Pen 741x" keep the listing filters and the SQL description match limited to this
 * test's rows.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class ConvertibleGiftsTests
    {
        /// <summary>
        /// Creates an enabled gift with ten in stock and returns it, carrying the GiftID the
        /// provider assigned.
        /// </summary>
        private static ConvertibleGift CreateGift(string subject, int price)
        {
            ConvertibleGift gift = new ConvertibleGift { Subject = subject, Body = "", Price = price, ImageFileName = "gift.png", IsEnabled = true, TotalCount = 10 };
            ServiceDataProvider.Instance().CreateUpdateDeleteGift(gift, DataProviderAction.Create);
            return gift;
        }

        [Fact]
        public void AnExchangeIsLoggedCountedOnTheGiftAndItsPointsGoToTheSite()
        {
            ConvertibleGift gift = CreateGift("Mug 7400", 30);
            ConvertibleGiftExchangeRecords.GetLatestRecords(10);
            // A record's Price is the total for its TotalCount: two gifts at 30 each make 60.
            ConvertibleGiftExchangeRecords.CreateRecord(new ConvertibleGiftExchangeRecord { GiftID = gift.GiftID, UserID = 7401, UserDisplayName = "ann", Price = 60, TotalCount = 2 });
            ConvertibleGiftExchangeRecords.CreateRecord(new ConvertibleGiftExchangeRecord { GiftID = gift.GiftID, UserID = 7402, UserDisplayName = "bob", Price = 30, TotalCount = 1 });

            // The latest records are listed newest first, so bob's record comes before ann's.
            Assert.Equal(new[] { 7402, 7401 }, ConvertibleGiftExchangeRecords.GetLatestRecords(2).Select(r => r.UserID));
            Assert.Equal(2, ConvertibleGiftExchangeRecords.GetRecords(gift.GiftID, null, 1).TotalRecords);
            Assert.Equal("ann", ConvertibleGiftExchangeRecords.GetRecords(null, 7401, 1).Records.Single().UserDisplayName);
            // ExchangedCount adds up the TotalCount of the records: 2 + 1 = 3.
            Assert.Equal(3, ServiceDataProvider.Instance().GetGift(gift.GiftID).ExchangedCount);
            // The system trade point records that mention the gift's subject add up to the record
            // prices: 60 + 30 = 90.
            Assert.Equal(90, System.Convert.ToInt32(Database.Scalar("select sum(TradePoints) from spb_SystemTradePointRecords where Description like '%Mug 7400%'")));
        }

        [Fact]
        public void GiftsAreListedAndApplicationsSettled()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            ConvertibleGift cheap = CreateGift("Pen 7410", 5);
            ConvertibleGift dear = CreateGift("Pen 7411", 500);
            dear.IsEnabled = false;
            provider.CreateUpdateDeleteGift(dear, DataProviderAction.Update);
            // The admin listing still includes the disabled gift, and lists it first because it
            // was created last.
            Assert.Equal(new List<int> { dear.GiftID, cheap.GiftID }, provider.GetGiftIDsForAdmin(100, 10, 1, "Pen 741").GetAll());
            // Only `cheap` is expected from the price-sorted listing; `dear` is both disabled and
            // priced at 500.
            Assert.Equal(new List<int> { cheap.GiftID }, provider.GetGiftIDsSortBy(ConvertibleGiftSortBy.Price, 1, 6, 10).GetAll());
            provider.CreateUpdateDeleteGift(dear, DataProviderAction.Delete);
            Assert.Null(ConvertibleGifts.GetGift(dear.GiftID, true));

            ConvertibleGiftExchangeApply apply = new ConvertibleGiftExchangeApply { GiftID = cheap.GiftID, UserID = 7410, UserDisplayName = "cy", Price = 5, TotalCount = 1 };
            apply.Consignee = "Cy";
            provider.CreateUpdateApply(apply, DataProviderAction.Create);
            Assert.Contains(apply.ApplyID, provider.GetApplyIDsForAdmin(ConvertibleGiftExchangeApplyStatuses.Unsettled, 100, 100, 1).GetAll());
            apply.ApplyStatus = ConvertibleGiftExchangeApplyStatuses.Accept;
            apply.ReplyBody = "Sent";
            provider.CreateUpdateApply(apply, DataProviderAction.Update);

            ConvertibleGiftExchangeApply read = provider.GetApply(provider.GetApplyIDsOfUser(7410, 100, 10, 1).GetAll().Single());
            Assert.Equal(new object[] { ConvertibleGiftExchangeApplyStatuses.Accept, "Cy", "Sent" }, new object[] { read.ApplyStatus, read.Consignee, read.ReplyBody });
            provider.DeleteApply(apply.ApplyID);
            Assert.Null(provider.GetApply(apply.ApplyID));
        }
    }
}
