using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Vote;
using Xunit;

namespace SpaceBuilder.Tests.Vote
{
    [Collection("Vote")]
    public class VoteStatisticsTests
    {
        private readonly VoteDataProvider provider = VoteDataProvider.Instance();

        [Fact]
        public void ASectionIsCreatedRecountedAndDeleted()
        {
            VoteSections.CreateSection(new VoteSection { PresentAreaID = Votes.AreaID, OwnerID = 10040 });
            Assert.Equal(10040, VoteSections.GetSection(Votes.AreaID, 10040, true).OwnerID);
            Votes.Create(10040, 10040, "running", "x");
            VoteThread closed = Votes.Create(10040, 10040, "closed", "x");
            closed.VoteStaus = VoteStatuses.Expired;
            provider.CreateUpdateThread(closed, DataProviderAction.Update);

            provider.ExecVoteSectionResetStatistics(new List<int> { provider.GetSection(Votes.AreaID, 10040).SectionID });
            VoteSection counted = provider.GetSection(Votes.AreaID, 10040);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { counted.TotalThreadCount, counted.OverdueThreadCount, counted.ProgressThreadCount });

            VoteSections.DeleteSection(Votes.AreaID, 10040);
            Assert.Null(VoteSections.GetSection(Votes.AreaID, 10040, true));
            Assert.Null(provider.GetSection(Votes.AreaID, 10040));
        }
    }
}
