/*
 * Turns a topic in the query string into a redirect through Redirect301. A missing or empty topic
 * gets a 404, a topic with a known ID goes to its topic page, and any other topic goes to a topic
 * search whose page depends on the optional mode value.
 */
using System.Web;
using SpaceBuilder.Utils;
using SpaceBuilder.MicroBlog;

namespace SpaceBuilder.MicroBlog.Handlers
{
    public class MicroBlogTopicUrlHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string topic = context.Request.QueryString["topic"];

            if (string.IsNullOrEmpty(topic))
            {
                WebUtils.Return404(context);
            }
            else
            {
                // Mode stays 0 when the parameter is absent, and TryParse also leaves 0 when the
                // text is not a valid integer; the number is then cast straight to PostModes.
                int tempMode = 0;

                if (!string.IsNullOrEmpty(context.Request.QueryString["mode"]))
                    int.TryParse(context.Request.QueryString["mode"], out tempMode);

                string rUrl = string.Empty;
                int topicID = MicroBlogTopics.GetTopicIDByTopic(topic);

                // Only an ID above zero counts as a found topic; zero or a negative result falls
                // back to the search URL built from the raw topic text.
                if (topicID > 0)
                    rUrl = SpaceBuilder.Common.SiteUrls.Instance().Topic(topicID, null);
                else
                    rUrl = SpaceBuilder.Common.SiteUrls.Instance().SearchTopic(topic, (PostModes)tempMode);

                context.Redirect301(rUrl);
            }
        }

        #endregion
    }
}
