using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;
using SpaceBuilder.Common;
using SpaceBuilder.MicroBlog;
using Xunit;

namespace SpaceBuilder.Tests.MicroBlog
{
    public class MicroBlogBodyReplaceTests
    {
        [Fact]
        public void ANewPostIsFormatted()
        {
            MicroBlogSite.Start();
            Database.StoreUser(12010, "mbPoster");
            Database.StoreUser(12011, "mbFriend");
            MicroBlogSite.SignIn("mbPoster");
            MicroBlogThread thread = new MicroBlogThread() { UserID = 12010, OwnerUserID = 12010, Body = "看 http://example.org/mb?b=1 #mb旅行# @mbFriend @mbNobody [1:smile]" };

            // Only the member who exists is returned: mbFriend (12011), not mbNobody.
            List<int> mentioned = MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(thread, ObjectState.Create);

            // The alias is read back from the table, so the assertions do not depend on how
            // aliases are made.
            string alias = (string)Database.Scalar("select Alias from spb_ShortUrls where URL = @URL", new SqlParameter("@URL", "http://example.org/mb?b=1"));
            Assert.Equal(new List<int>() { 12011 }, mentioned);
            Assert.Equal("看 http://" + alias + " #mb旅行# @mbFriend @mbNobody [1:smile]", thread.Body);
            Assert.Equal("看 http://127.0.0.1:8080/" + alias + " #mb旅行# @mbFriend @mbNobody [1:smile]", thread.ForwardBody);
            Assert.True(MicroBlogTopics.GetTopicIDByTopic("mb旅行") > 0);
            // The link's href is the original URL, while its text is the short form. The topic is
            // percent-encoded as UTF-8 in its URL. A known member links to their microblog page
            // and an unknown name to user search. "[1:smile]" becomes the "smile" emoticon image.
            Assert.Equal("看 <a href=\"http://example.org/mb?b=1\" target=\"_blank\" type=\"None\" playUrl=\"\">http://127.0.0.1:8080/" + alias + "</a>"
                + " <a href=\"/Services/MicroBlog/TopicUrl.ashx?topic=mb%e6%97%85%e8%a1%8c&mode=0\" target=\"_blank\">#mb旅行#</a>"
                + " <a href=\"/MicroBlog/u/mbFriend/MicroBlogs\" title=\"mbFriend\" target=\"_blank\" >@mbFriend</a>"
                + " <a href=\"/MicroBlog/SearchUsers?Keyword=mbNobody\" title=\"mbNobody\" target=\"_blank\">@mbNobody</a>"
                + " <img src=\"/Emoticons/default/smile.png\" title=\"Smile\" alt=\"Smile\" />", thread.LinkBody);
            Assert.Equal(thread.LinkBody, thread.UserDataBody);

            // The braces are kept literally. With HasPhoto set, UserDataBody is the body followed
            // by extra markup, starting with '<'.
            MicroBlogThread photo = new MicroBlogThread() { UserID = 12010, OwnerUserID = 12010, Body = "mb set {a} and {0}", HasPhoto = true };
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(photo, ObjectState.Create);
            Assert.StartsWith("mb set {a} and {0}<", photo.UserDataBody);

            MicroBlogThread media = new MicroBlogThread() { UserID = 12010, OwnerUserID = 12010, Body = "http://example.org/mb.mp3 http://example.org/mb.mp4" };
            // An .mp3 link sets HasMusic and an .mp4 link sets HasVideo.
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(media, ObjectState.Create);
            Assert.True(media.HasMusic && media.HasVideo);

            PropertyInfo shortUrlDomain = typeof(SPBConfig).GetProperty("ShortUrlDomain");
            string configured = SPBConfig.Instance().ShortUrlDomain;
            MicroBlogThread noDomain = new MicroBlogThread() { UserID = 12010, OwnerUserID = 12010, Body = "看 http://example.org/mbNoDomain" };
            // ShortUrlDomain is set by reflection and restored in the finally block, so that the
            // tests that follow see the configured domain again.
            shortUrlDomain.SetValue(SPBConfig.Instance(), string.Empty);
            try
            {
                MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(noDomain, ObjectState.Create);
            }
            finally
            {
                shortUrlDomain.SetValue(SPBConfig.Instance(), configured);
            }
            alias = (string)Database.Scalar("select Alias from spb_ShortUrls where URL = @URL", new SqlParameter("@URL", "http://example.org/mbNoDomain"));
            Assert.Equal("看 http://" + alias, noDomain.Body);
            Assert.Equal("看 /" + alias, noDomain.ForwardBody);
            Assert.Equal("看 <a href=\"http://example.org/mbNoDomain\" target=\"_blank\" type=\"None\" playUrl=\"\">/" + alias + "</a>", noDomain.LinkBody);

            Database.StoreUser(24010, "mbHmA");
            Database.StoreUser(24011, "mbHmAb");
            MicroBlogThread twice = new MicroBlogThread() { UserID = 12010, OwnerUserID = 12010,
                Body = "http://example.org/mbA http://example.org/mbB http://example.org/mbA http://example.org/mbAb @mbHmA @mbFriend @mbHmA @mbHmAb #mbT1# #mbT2# #mbT1#" };
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(twice, ObjectState.Create);
            string[] aliases = new string[] { "mbA", "mbB", "mbA", "mbAb" };
            for (int i = 0; i < aliases.Length; i++)
                aliases[i] = (string)Database.Scalar("select Alias from spb_ShortUrls where URL = @URL", new SqlParameter("@URL", "http://example.org/" + aliases[i]));
            Assert.Equal("http://" + string.Join(" http://", aliases) + " @mbHmA @mbFriend @mbHmA @mbHmAb #mbT1# #mbT2# #mbT1#", twice.Body);
            Assert.Equal("http://127.0.0.1:8080/" + string.Join(" http://127.0.0.1:8080/", aliases) + " @mbHmA @mbFriend @mbHmA @mbHmAb #mbT1# #mbT2# #mbT1#", twice.ForwardBody);
            // 11 anchors: four links, four mentions and three topics, counting every repeat. mbA
            // and mbHmA being prefixes of mbAb and mbHmAb does not merge them.
            Assert.Equal(11, Regex.Matches(twice.LinkBody, "<a ").Count);
            Assert.StartsWith("<a href=\"http://example.org/mbA\" target=\"_blank\" type=\"None\" playUrl=\"\">http://127.0.0.1:8080/" + aliases[0] + "</a> <a href=\"http://example.org/mbB\"", twice.LinkBody);
            Assert.Contains(" <a href=\"http://example.org/mbAb\" ", twice.LinkBody);
            // mbHmAb gets a link to its own page rather than being matched as mbHmA followed by
            // "b".
            Assert.Contains(" <a href=\"/MicroBlog/u/mbHmAb/MicroBlogs\" title=\"mbHmAb\" target=\"_blank\" >@mbHmAb</a> ", twice.LinkBody);

            MicroBlogThread repeated = new MicroBlogThread() { UserID = 12010, OwnerUserID = 12010, Body = "#mbT3# #mbT3# #mbT4#" };
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(repeated, ObjectState.Create);
            // The topic after a repeated one is still linked and created.
            Assert.EndsWith(" <a href=\"/Services/MicroBlog/TopicUrl.ashx?topic=mbT4&mode=0\" target=\"_blank\">#mbT4#</a>", repeated.LinkBody);
            Assert.True(MicroBlogTopics.GetTopicIDByTopic("mbT4") > 0);
        }

        [Fact]
        public void AStoredPostIsFormattedFromItsShortLinksAndAUrlIsStoredOnce()
        {
            MicroBlogSite.Start();
            Database.StoreUser(12012, "mbPoster2");
            MicroBlogSite.SignIn("mbPoster2");
            MicroBlogThread first = new MicroBlogThread() { UserID = 12012, OwnerUserID = 12012, Body = "http://example.org/mbOnce" };
            MicroBlogThread second = new MicroBlogThread() { UserID = 12012, OwnerUserID = 12012, Body = "http://example.org/mbOnce" };
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(first, ObjectState.Create);
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(second, ObjectState.Create);
            // The same URL gets the same alias both times, so the two bodies match.
            Assert.Equal(first.Body, second.Body);

            string storedBody = first.Body + " #mbStoredTopic# @mbPoster2";
            // ThreadID 1 marks the post as already stored.
            MicroBlogThread stored = new MicroBlogThread() { ThreadID = 1, UserID = 12012, OwnerUserID = 12012, Body = storedBody };
            List<int> mentioned = MicroBlogEventManager.Instance().ExecuteBeforMicroBlogBodyChangeEvents(stored, ObjectState.Create);

            Assert.Empty(mentioned);
            Assert.Equal(storedBody, stored.Body);
            Assert.StartsWith("<a href=\"http://example.org/mbOnce\"", stored.LinkBody);
            Assert.Contains(">@mbPoster2</a>", stored.LinkBody);
            Assert.Equal(0, MicroBlogTopics.GetTopicIDByTopic("mbStoredTopic"));
            // No mentions, topics or UserDataBody are produced, but LinkBody is still built and
            // its link leads back to the original URL.
            Assert.Null(stored.UserDataBody);
        }
    }
}
