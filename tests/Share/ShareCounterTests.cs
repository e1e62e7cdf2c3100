/*
 * Checks how share thread hits reach the database: views queued through Counter are written when
 * ShareThreadCounter.ExecQueue runs, and the ShareStatistics job rebuilds a thread's counters from
 * its rows.
 */
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareCounterTests
    {
        [Fact]
        public void QueuedViewsAreSavedByTheCounter()
        {
            ShareThread thread = Shares.CreateThread("s9-view-1", 9070);
            Counter.IncreaseCount<ShareThreadCounter>(IncreasableCountTypes.Post, thread.ThreadID);
            Counter.IncreaseCount<ShareThreadCounter>(IncreasableCountTypes.Post, thread.ThreadID);

            // Other queued entries may be flushed in the same run, hence >= 1; a second run finds
            // the queue empty and returns 0.
            Assert.True(new ShareThreadCounter().ExecQueue() >= 1);
            ShareThread stored = ShareDataProvider.Instance().GetShareThread(thread.ThreadID);
            Assert.Equal(2, stored.HitTimes);
            Assert.Equal(2, stored.DayHitTimes);
            Assert.Equal(0, new ShareThreadCounter().ExecQueue());
        }

        [Fact]
        public void StatisticsRecountTheSharesCountersFromTheirRows()
        {
            ShareThread thread = Shares.CreateThread("s9-stat-1", 9071);
            Shares.CreateUserShare(thread, 9071);
            Shares.CreateUserShare(thread, 9072);
            ShareDataProvider.Instance().SaveShareThreadCounterQueue(new System.Collections.Generic.Dictionary<int, int> { { thread.ThreadID, 3 } });
            // Six counters are set to 9 first, so each of those values below can only come from
            // the job's recount.
            Database.Execute("update spb_ShareThreads set UserCount = 9, DayUserCount = 9, StageUserCount = 9, DayHitTimes = 9, StageHitTimes = 9, CommentCount = 9 where ThreadID = " + thread.ThreadID);
            // Back-dating 9072's share by three days puts it outside the day count, which is 1,
            // but inside the stage count, which is 2.
            Database.Execute("update spb_UserShareThreads set DateCreated = DATE_SUB(NOW(), INTERVAL 3 DAY) where UserID = 9072 and ThreadID = " + thread.ThreadID);

            ConfiguredJobs.Run("ShareStatistics");
            ShareThread stored = ShareDataProvider.Instance().GetShareThread(thread.ThreadID);
            Assert.Equal(2, stored.UserCount);
            Assert.Equal(1, stored.DayUserCount);
            Assert.Equal(2, stored.StageUserCount);
            Assert.Equal(3, stored.DayHitTimes);
            Assert.Equal(3, stored.StageHitTimes);
            // HitTimes was not overwritten and stays at the 3 saved through the queue.
            Assert.Equal(3, stored.HitTimes);
            Assert.Equal(0, stored.CommentCount);
        }
    }
}
