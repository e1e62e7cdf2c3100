/*
 * Walks a site share through the share provider. It covers lookup by URL salt, reading back the
 * stored fields, a successful update, the failure status for an unknown thread ID, and salts
 * produced by the configured URL parsers.
 */
using SpaceBuilder.Common;
using SpaceBuilder.MicroBlog;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareThreadTests
    {
        [Fact]
        public void ASecondShareOfAUrlFindsTheFirstBySalt()
        {
            ShareThread thread = Shares.CreateThread("s9-link-1", 9001, MediaTypes.Video);
            Assert.True(thread.ThreadID > 0);

            int foundID;
            // UrlSaltIsExist returns the matching thread ID through its out parameter; on a miss
            // it returns false and sets that ID to 0.
            Assert.True(ShareDataProvider.Instance().UrlSaltIsExist("s9-link-1", out foundID));
            Assert.Equal(thread.ThreadID, foundID);
            Assert.False(ShareDataProvider.Instance().UrlSaltIsExist("s9-link-none", out foundID));
            Assert.Equal(0, foundID);

            ShareThread stored = ShareThreads.GetThread(thread.ThreadID, true);
            Assert.Equal("http://example.org/s9-link-1", stored.URL);
            Assert.Equal(MediaTypes.Video, stored.MediaType);
            // Shares.CreateThread stores this status, so the read confirms the value round-trips.
            Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, stored.AuditingStatus);

            thread.Subject = "Renamed";
            Assert.Equal(CreateUpdateShareThreadStatuses.Success, ShareDataProvider.Instance().CreateUpdateShareThread(thread, DataProviderAction.Update));
            Assert.Equal("Renamed", ShareDataProvider.Instance().GetShareThread(thread.ThreadID).Subject);
            // No stored thread has ID -1, so the update is expected to return UnknownFailure
            // rather than throw.
            thread.ThreadID = -1;
            Assert.Equal(CreateUpdateShareThreadStatuses.UnknownFailure, ShareDataProvider.Instance().CreateUpdateShareThread(thread, DataProviderAction.Update));

            // The configured URL parsers give a URL the salt by which its earlier share is found.
            ShareThread salted = Shares.CreateThread(UrlManager.Instance().CreateUrlInfo("http://example.org/s9-salted").UrlSalt, 9001);
            // Parsing the same URL twice yields the same salt, so the first share is found; a
            // different URL's salt finds nothing.
            Assert.True(ShareDataProvider.Instance().UrlSaltIsExist(UrlManager.Instance().CreateUrlInfo("http://example.org/s9-salted").UrlSalt, out foundID));
            Assert.Equal(salted.ThreadID, foundID);
            Assert.False(ShareDataProvider.Instance().UrlSaltIsExist(UrlManager.Instance().CreateUrlInfo("http://example.org/s9-salted2").UrlSalt, out foundID));
        }
    }
}
