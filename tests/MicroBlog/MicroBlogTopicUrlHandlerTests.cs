/*
 * Calls the topic-link handler of a running site over HTTP and reads back the status code and the
 * Location header. The handler is expected to answer 301 to the topic page when a topic with that
 * body exists, and 301 to a keyword search when none does. Mode 1 picks the mobile search page
 * instead. An empty topic is expected to get 404.
 */
using System;
using System.Net;
using SpaceBuilder.MicroBlog;
using Xunit;

namespace SpaceBuilder.Tests.MicroBlog
{
    /// <summary>
    /// Through the running site, at the address scripts/test.sh gives in SITE_URL.
    /// </summary>
    public class MicroBlogTopicUrlHandlerTests
    {
        /// <summary>
        /// Redirects are turned off so the 301 itself is seen. An error status throws WebException,
        /// and its attached response is used instead, so a 404 comes back as "404 " with an empty
        /// Location.
        /// </summary>
        private static string Get(string url)
        {
            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.AllowAutoRedirect = false;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
                return (int)response.StatusCode + " " + response.Headers["Location"];
        }

        [Fact]
        public void ATopicLinkLeadsToTheTopicOrToItsSearch()
        {
            string site = Environment.GetEnvironmentVariable("SITE_URL");
            MicroBlogTopic topic = new MicroBlogTopic() { Body = "mbLinkTopic", UserID = 12050 };
            MicroBlogTopics.CreateTopic(topic);

            Assert.Equal("301 /MicroBlog/ShowMicroBlogTopic?topicID=" + topic.TopicID, Get(site + "Services/MicroBlog/TopicUrl.ashx?topic=mbLinkTopic&mode=0"));
            Assert.Equal("301 /MicroBlog/SearchMicroBlogs?keyWord=mbNoTopic", Get(site + "Services/MicroBlog/TopicUrl.ashx?topic=mbNoTopic&mode=0"));
            Assert.Equal("301 /MobileMicroBlog/ListTopicMicroBlogThreads?keyWord=mbNoTopic", Get(site + "Services/MicroBlog/TopicUrl.ashx?topic=mbNoTopic&mode=1"));
            Assert.Equal("404 ", Get(site + "Services/MicroBlog/TopicUrl.ashx?topic=&mode=0"));

            MicroBlogTopic plus = new MicroBlogTopic() { Body = "mbC++97", UserID = 12050 };
            MicroBlogTopics.CreateTopic(plus);
            // %2b is an encoded plus, so the handler has to decode it to find mbC++97. A literal +
            // in a query would read as a space.
            Assert.Equal("301 /MicroBlog/ShowMicroBlogTopic?topicID=" + plus.TopicID, Get(site + "Services/MicroBlog/TopicUrl.ashx?topic=mbC%2b%2b97&mode=0"));
        }
    }
}
