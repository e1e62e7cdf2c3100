using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Vote;
using Xunit;

namespace SpaceBuilder.Tests.Vote
{
    [Collection("Vote")]
    public class VoteThreadTests
    {
        private readonly VoteDataProvider provider = VoteDataProvider.Instance();

        [Fact]
        public void AVoteWithItsOptionsIsStoredReadUpdatedAuditedAndDeleted()
        {
            VoteThread thread = VoteThreads.GetThread(Votes.Create(10001, 10001, "Lunch?", "Rice", "Noodles").ThreadID, true);
            Assert.Equal("Lunch?", thread.Subject);
            Assert.Equal(new[] { "Rice", "Noodles" }, thread.VoteOptions.Values.Select(o => o.OptionName));

            thread.Subject = "Dinner?";
            provider.CreateUpdateThread(thread, DataProviderAction.Update);
            VoteOption rice = thread.VoteOptions.Values.First();
            rice.OptionName = "Fried rice";
            provider.CreateUpdateVoteOption(rice, DataProviderAction.Update);
            provider.UpdateThreadAuditingStatus(new List<int> { thread.ThreadID }, AuditingStatuses.Unaudited);

            VoteThread updated = provider.GetThread(thread.ThreadID);
            Assert.Equal("Dinner?", updated.Subject);
            Assert.Equal("Fried rice", updated.VoteOptions[rice.OptionID].OptionName);
            Assert.Equal(AuditingStatuses.Unaudited, updated.AuditingStatus);

            provider.DeleteThread(thread.ThreadID);
            Assert.Null(provider.GetThread(thread.ThreadID));
        }
    }
}
