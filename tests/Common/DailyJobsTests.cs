/*
 * Runs scheduled jobs through ConfiguredJobs and checks their effects on rows this test creates.
 * It covers ending moderations, expiring announcements, and deleting recommendations whose
 * deadline has passed. It also checks that GetManageableCounts counts the items waiting for an
 * administrator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class DailyJobsTests
    {
        [Fact]
        public void TheModeratedStatusTaskEndsOnlyModerationsThatAreOver()
        {
            Database.StoreUser(7600, "moderated7600");
            Database.StoreUser(7601, "moderated7601");
            // User 7601's moderation ends tomorrow and 7600's ended yesterday, so only 7600 should
            // be released by the job.
            Database.Execute("update spb_Users set IsModerated = 1, ModeratedExpiredDate = date_add(now(), interval 1 day) where UserID = 7601");
            Database.Execute("update spb_Users set IsModerated = 1, ModeratedExpiredDate = date_add(now(), interval -1 day) where UserID = 7600");

            ConfiguredJobs.Run("UpdateUserModeratedStatus");
            // The values are concatenated in UserID order, so "0,1" means 7600 was cleared and
            // 7601 is still moderated.
            Assert.Equal("0,1", Database.Scalar("select group_concat(IsModerated order by UserID) from spb_Users where UserID in (7600, 7601)"));
        }

        [Fact]
        public void ExecutePerDayExpiresAnnouncementsAndDeletesDelayedRecommendations()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            Announcement announcement = new Announcement { PresentAreaID = 7610, Subject = "Past", AnnouncementStatus = AnnouncementStatuses.Published,
                ReleaseDate = DateTime.Now.AddDays(-3), DateExpired = DateTime.Now.AddDays(-1) };
            provider.CreateUpdateDeleteAnnouncement(announcement, DataProviderAction.Create);
            // The deadline is one minute in the past, so the item is already due for deletion when
            // the job runs.
            RecommendedItem item = new RecommendedItem { CommendTypeID = 7610, ApplicationID = 7610, ItemID = 1, Deadline = DateTime.Now.AddMinutes(-1) };
            provider.CreateUpdateRecommendedItem(item, DataProviderAction.Create);

            // A single run of this job is expected both to expire the announcement and to delete
            // the recommendation.
            ConfiguredJobs.Run("ExecutePerDay");
            Assert.Equal(AnnouncementStatuses.Expired, provider.GetAnnouncement(announcement.ThreadID).AnnouncementStatus);
            Assert.Null(provider.GetRecommendedItem<RecommendedItem>(item.CommendID));
        }

        [Fact]
        public void ManageableCountsCountWhatWaitsForTheAdministrator()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            // The counts are compared as differences from this snapshot, because pending rows from
            // elsewhere may already exist.
            Dictionary<ServiceManageableCounts, int> before = provider.GetManageableCounts();
            Database.StoreUser(7620, "pending7620");
            Database.StoreUser(7621, "pending7621", UserTypes.Company);
            Database.Execute("update spb_Users set IsApproved = 0 where UserID in (7620, 7621)");
            provider.CreateUpdateApply(new ConvertibleGiftExchangeApply { GiftID = 7620, UserID = 7620, TotalCount = 1 }, DataProviderAction.Create);

            Dictionary<ServiceManageableCounts, int> after = provider.GetManageableCounts();
            // The dictionary holds six kinds of counts.
            Assert.Equal(6, after.Count);
            // One person user, one company user and one application were added, so each of these
            // three counts should rise by exactly 1.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { ServiceManageableCounts.PendingPersonUserCount, ServiceManageableCounts.PendingCompanyUserCount,
                ServiceManageableCounts.PendingConvertibleGiftExchangeApplyCount }.Select(c => after[c] - before[c]));
        }
    }
}
