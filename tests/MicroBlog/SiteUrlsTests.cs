/*
 * Checks the URLs SiteUrls builds for a member, a post, a topic and a photo attachment, with
 * routes registered first by Start.
 */
using SpaceBuilder.Common;
using SpaceBuilder.MicroBlog;
using Xunit;

namespace SpaceBuilder.Tests.MicroBlog
{
    public class SiteUrlsTests
    {
        [Fact]
        public void UrlsOfAMemberAPostATopicAndAPhoto()
        {
            MicroBlogSite.Start();
            Database.StoreUser(12001, "mbUrls");
            MicroBlogTopic topic = new MicroBlogTopic() { Body = "mbUrlsTopic", UserID = 12001 };
            MicroBlogTopics.CreateTopic(topic);
            SiteUrls urls = SiteUrls.Instance();

            Assert.Equal("/MicroBlog/u/mbUrls", urls.UserMicroBlogHome(12001));
            Assert.Equal("/MicroBlog/u/mbUrls/MicroBlogs", urls.MyMicroBlogs(12001));
            Assert.Equal("/MicroBlog/ShowMicroBlogThread?userDomainName=mbUrls&threadID=7", urls.ShowMicroBlog(12001, 7));
            // The topic is asked for in upper case and is still found by its body, which yields
            // its ID.
            Assert.Equal("/MicroBlog/ShowMicroBlogTopic?topicID=" + topic.TopicID, urls.Topic("MBURLSTOPIC", null));
            // Topic text is URL-encoded as UTF-8 with lower-case hex, and a space becomes +.
            Assert.Equal("/Services/MicroBlog/TopicUrl.ashx?topic=%e6%97%85+%e8%a1%8c&mode=1", urls.TopicUrl("旅 行", 1));
            // AssociateID 5 becomes the zero-padded folders 000/000/000/005, and the thumbnail
            // type adds -thumbnail before the extension.
            Assert.Equal("/Uploads/MicroBlogAttachmentStorage/000/000/000/005/a-thumbnail.jpg",
                urls.MicroBlogPhotoUrl(new Attachment("MicroBlogAttachmentStorage", "a.jpg") { AssociateID = 5 }, MicroBlogPhotoTypes.Thumbnail));
        }
    }
}
