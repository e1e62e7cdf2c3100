/*
 * Checks how a processed NoticeRecord becomes an in-site notice record with an unread count. It
 * also checks member notice settings that fall back to the site's settings for the "i6-way" key,
 * and the configured job that purges old records. Notify sends a NewPhotoComment notice to a
 * member through the processor factory.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class NoticesTests
    {
        /// <summary>
        /// The item is looked up by its key, the receiver's name is built from the id, and the
        /// other fields are fixed.
        /// </summary>
        private static void Notify(int userID, string subject)
        {
            NoticeItem item = NoticeSettingsManager.GetNoticeItem("NewPhotoComment");
            NoticeProcessorFactory.Instance().ProcessNotice(new NoticeRecord
            {
                UserID = userID, Receiver = "n-" + userID, NoticeItemID = item.ItemID, NoticeItemKey = item.ItemKey,
                LeadingActorUserID = 6089, LeadingActor = "someone", RelativeItemID = 5, RelativeItemName = "a photo", Subject = subject
            });
        }

        [Fact]
        public void ProcessedNoticesAreKeptInTheSiteUntilRead()
        {
            Notify(6081, "first");
            Assert.Equal(1, InstationNotices.GetNoReadCount(6081));
            Notify(6081, "second");

            Assert.Equal(2, InstationNotices.GetNoReadCount(6081));
            PagingDataSet<InstationNoticeRecord> page = InstationNotices.GetInstationNoticeRecords(1, 6081);
            // Records are listed newest first.
            Assert.Equal(new[] { "second", "first" }, page.Records.Select(r => r.Subject));
            Assert.Equal("NewPhotoComment", page.Records[0].NoticeItemKey);

            // Marking the page read brings both the manager's count and the provider's count to 0.
            InstationNotices.BatchSetIsRead(6081, 1, page.Records);

            Assert.Equal(0, InstationNotices.GetNoReadCount(6081));
            Assert.Equal(0, NoticeDataProvider.Instance().GetNoReadCount(6081));
            Assert.True(InstationNotices.GetInstationNoticeRecords(1, 6081).Records.All(r => r.IsReaded));
        }

        [Fact]
        public void UsersFollowTheSiteNoticeSettingsUntilTheyKeepTheirOwn()
        {
            Database.StoreUser(6082, "n-6082");
            Dictionary<string, NoticeItem> items = NoticeSettingsManager.GetNoticeItems(UserTypes.Person);
            Assert.Equal("New comment on a photo", NoticeSettingsManager.GetItemNameRes(items["NewPhotoComment"].ItemID)["en-US"]);
            Assert.Equal(103, NoticeSettingsManager.GetNoticeItems(UserTypes.Company)["NewVoteComment"].ItemID);

            NoticeSettingsManager.UpdateGlobalNoticeSettings("i6-way", UserTypes.Person, items.Values.ToDictionary(i => i.ItemID));
            Dictionary<int, NoticeItem> own = NoticeSettingsManager.GetUserNoticeSettings("i6-way", 6082, true);
            Assert.Equal(items.Count, own.Count);

            // The member keeps one of the items he was shown.
            NoticeItem tag = items["NewTagUserInPhoto"];
            // The returned dictionary is reused and cut down to the one kept item.
            own.Clear();
            own[tag.ItemID] = tag;
            NoticeSettingsManager.UpdateUserNoticeSettings("i6-way", 6082, own);
            // The provider stores only the kept item.
            Assert.Equal(new[] { tag.ItemID }, NoticeDataProvider.Instance().GetUserNoticeItemSettingss("i6-way", 6082).Keys);
            // Saving an empty dictionary leaves the member with no settings of his own, so he
            // follows the site again and gets every item.
            NoticeSettingsManager.UpdateUserNoticeSettings("i6-way", 6082, new Dictionary<int, NoticeItem>());
            Assert.Equal(items.Count, NoticeSettingsManager.GetUserNoticeSettings("i6-way", 6082, true).Count);
            Assert.Equal(items.Count, NoticeSettingsManager.GetGlobalNoticeSettings("i6-way", UserTypes.Person, true).Count);
            // No site settings exist for company users under this key.
            Assert.Empty(NoticeSettingsManager.GetGlobalNoticeSettings("i6-way", UserTypes.Company, true));

            // The site then keeps one item: so does the member who follows it.
            NoticeSettingsManager.UpdateGlobalNoticeSettings("i6-way", UserTypes.Person, new Dictionary<int, NoticeItem> { { tag.ItemID, tag } });
            Assert.Equal(new[] { tag.ItemID }, NoticeSettingsManager.GetUserNoticeSettings("i6-way", 6082, true).Keys);
        }

        [Fact]
        public void TheConfiguredTaskDeletesNoticesOlderThanThirtyDays()
        {
            Notify(6083, "old");
            Notify(6083, "new");
            // Backdates the "old" record by 31 days, past the job's thirty-day limit.
            Database.Execute("update spb_InstationNoticeRecords set DateCreated = now() - interval 31 day where UserID = 6083 and Subject = 'old'");

            ConfiguredJobs.Run("DeleteDelayedNoticeRecords");

            Assert.Equal(new[] { "new" }, NoticeDataProvider.Instance().GetInstationNoticeRecords(100, 10, 1, 6083).GetAll().Select(r => r.Subject));
        }
    }
}
