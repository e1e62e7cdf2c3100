/*
 * Extension methods on SiteUrls that build the microblog's URLs. Image URLs use the storage
 * provider's direct URL when it allows one, and otherwise point at an .ashx handler on the file
 * handler site. User pages turn a user ID into a name through UserID2UserNameDictionary and then
 * delegate to the name-based overload, which builds a routed or action URL through SPBUrlHelper.
 * Topic links go to a topic page by ID, fall back to a keyword search, or pass through
 * TopicUrl.ashx.
 */
using System;
using System.Web;
using SpaceBuilder.Utils;

namespace SpaceBuilder.MicroBlog
{
    public static class SiteUrlsExtensions
    {
        public static string MicroBlogPhotoUrl(this SpaceBuilder.Common.SiteUrls siteUrls, SpaceBuilder.Common.Attachment attachment, MicroBlogPhotoTypes photoType)
        {
            // A null attachment yields an empty string.
            if(attachment==null) return string.Empty;
            if (SpaceBuilder.Common.FileStorageProvider.Instance(MicroBlogAttachmentManager.Instance().StorageProviderName).EnableDirectlyUrl)
            {
                // Only Image and Thumbnail can be served directly; any other photo type goes
                // through the handler even when direct URLs are enabled.
                if (photoType == MicroBlogPhotoTypes.Image || photoType == MicroBlogPhotoTypes.Thumbnail)
                    return MicroBlogAttachmentManager.Instance().GetDirectlyUrl(attachment, photoType);
            }

            // photoType is written into the ImageType parameter by its enum name.
            return SpaceBuilder.Common.Globals.GetFullUrlInFileHandlerSite(MicroBlogAttachmentManager.Instance().StorageProviderName, string.Format("~/Services/MicroBlog/MicroBlogImage.ashx?AttachmentID={0}&ImageType={1}", attachment.AttachmentID, photoType));
        }

        public static string MicroBlogTopicLogoUrl(this SpaceBuilder.Common.SiteUrls siteUrls, MicroBlogTopic topic)
        {
            // The topic logo has no type filter: it uses the direct URL whenever the topic storage
            // provider enables one, otherwise the logo handler keyed by TopicID.
            if (SpaceBuilder.Common.FileStorageProvider.Instance(MicroBlogTopics.StorageProviderName).EnableDirectlyUrl)
            {
                return MicroBlogTopics.GetTopicPhotoDirectlyUrl(topic);
            }
            else
                return SpaceBuilder.Common.Globals.GetFullUrlInFileHandlerSite(MicroBlogTopics.StorageProviderName, string.Format("~/Services/MicroBlog/MicroBlogTopicLogo.ashx?topicID={0}", topic.TopicID));
        }

        public static string UserMicroBlogHome(this SpaceBuilder.Common.SiteUrls siteUrls, int userID)
        {
            string userName = SpaceBuilder.Common.UserID2UserNameDictionary.GetUserName(userID);
            return UserMicroBlogHome(siteUrls, userName);
        }

        /// <summary>
        /// When the current user's name equals the resolved name, ignoring case, the owner gets the
        /// MyMicroBlogs list instead of the public home; a null currentUser always gets the public
        /// home.
        /// </summary>
        public static string UserMicroBlogHome(this SpaceBuilder.Common.SiteUrls siteUrls, int userID, SpaceBuilder.Common.User currentUser)
        {
            string userName = SpaceBuilder.Common.UserID2UserNameDictionary.GetUserName(userID);

            if (currentUser != null && currentUser.UserName.Equals(userName, StringComparison.CurrentCultureIgnoreCase))
                return MyMicroBlogs(siteUrls, userID);

            return UserMicroBlogHome(siteUrls, userName);
        }

        public static string UserMicroBlogHome(this SpaceBuilder.Common.SiteUrls siteUrls, string userDomainName)
        {
            // The domain name is URL-decoded before it becomes the UserDomainName route value.
            return Web.SPBUrlHelper.RouteUrl("MicroBlogDomain_MyHome", new { action = "MyMicroBlogHome", UserDomainName = userDomainName.UrlDecode() });
        }

        public static string ShowMicroBlog(this SpaceBuilder.Common.SiteUrls siteRuls, int userID, int threadID)
        {
            string userName = SpaceBuilder.Common.UserID2UserNameDictionary.GetUserName(userID);
            return ShowMicroBlog(siteRuls, userName, threadID);
        }

        public static string ShowMicroBlog(this SpaceBuilder.Common.SiteUrls siteRuls, string userName, int threadID)
        {
            return Web.SPBUrlHelper.Action("ShowMicroBlogThread", "MicroBlog", new { userDomainName = userName, threadID = threadID });
        }

        /// <summary>
        /// Builds the short-link route from an alias; MicroBlogBodyReplace appends this path to its
        /// short domain or makes it absolute.
        /// </summary>
        public static string RedirectUrl(this SpaceBuilder.Common.SiteUrls siteRuls, string shortUrl)
        {
            return Web.SPBUrlHelper.RouteUrl("MicroBlogDomain_ShortUrl", new { action = "RedirectUrl", controller = "MicroBlog", shortUrl = shortUrl });
        }

        public static string MyMicroBlogs(this SpaceBuilder.Common.SiteUrls siteRuls, int userID)
        {
            string userName = SpaceBuilder.Common.UserID2UserNameDictionary.GetUserName(userID);
            return MyMicroBlogs(siteRuls, userName);
        }

        public static string MyMicroBlogs(this SpaceBuilder.Common.SiteUrls siteRuls, string userDomainName)
        {
            return Web.SPBUrlHelper.RouteUrl("MicroBlogDomain_UserMicroBlogs", new { action = "ListMyMicroBlogThreads", @UserDomainName = userDomainName });
        }

        public static string AtMe(this SpaceBuilder.Common.SiteUrls siteRuls, string userDomainName)
        {
            return Web.SPBUrlHelper.RouteUrl("MicroBlogDomain_ReferUserMicroBlogs", new { action = "ListReferMeMicroBlogs", @UserDomainName = userDomainName });
        }

        /// <summary>
        /// With includeReturnUrl, an existing ReturnUrl in the current request's query is passed
        /// on; otherwise the current RawUrl, URL-encoded, becomes the ReturnUrl.
        /// HttpContext.Current must be available.
        /// </summary>
        public static string MicroBlogHome(this SpaceBuilder.Common.SiteUrls siteRuls, bool includeReturnUrl)
        {
            if (includeReturnUrl)
            {
                HttpContext context = HttpContext.Current;
                string pathAndQuery = context.Request.Url.PathAndQuery;
                string returnUrl = SpaceBuilder.Common.SiteUrls.ExtractQueryParams(pathAndQuery)["ReturnUrl"];

                if (string.IsNullOrEmpty(returnUrl))
                    return MicroBlogHome(siteRuls, HttpContext.Current.Request.RawUrl.UrlEncode());
                else
                    return MicroBlogHome(siteRuls, returnUrl);
            }
            else
                return MicroBlogHome(siteRuls);
        }

        public static string MicroBlogHome(this SpaceBuilder.Common.SiteUrls siteRuls)
        {
            return MicroBlogHome(siteRuls, string.Empty);
        }

        /// <summary>
        /// This private string overload is where every public form ends; the parameterless form
        /// passes an empty ReturnUrl.
        /// </summary>
        private static string MicroBlogHome(this SpaceBuilder.Common.SiteUrls siteRuls, string ReturnUrl)
        {
            return Web.SPBUrlHelper.RouteUrl("MicroBlogDomain_Home", new { action = "MicroBlogHome", ReturnUrl = ReturnUrl });
        }

        public static string ListFollowUser(this SpaceBuilder.Common.SiteUrls siteRuls, string userDomainName, int sortBy) {
            return Web.SPBUrlHelper.Action("ListFollow", "MicroBlog", new { userDomainName = userDomainName, SortBy = sortBy });
        }

        public static string Topic(this SpaceBuilder.Common.SiteUrls siteRuls, string topic, bool? isFull)
        {
            int topicID = MicroBlogTopics.GetTopicIDByTopic(topic);
            return Topic(siteRuls, topicID, isFull);
        }

        public static string Topic(this SpaceBuilder.Common.SiteUrls siteRuls, int topicID, bool? isFull)
        {
            // Only an explicit true makes the URL absolute; null and false give the relative
            // action URL.
            if (isFull.HasValue && isFull.Value)
                return Utils.WebUtils.FullPath(Web.SPBUrlHelper.Action("ShowMicroBlogTopic", "MicroBlog", new { topicID = topicID }));
            else
                return Web.SPBUrlHelper.Action("ShowMicroBlogTopic", "MicroBlog", new { topicID = topicID });
        }

        public static string SearchTopic(this SpaceBuilder.Common.SiteUrls siteRuls, string topic, PostModes? mode)
        {
            // A null mode is treated as Message, and only WAP routes to the MobileMicroBlog
            // controller; both targets get the URL-encoded topic as keyWord.
            mode = mode ?? PostModes.Message;

            if (mode == PostModes.WAP && mode.HasValue)
                return Web.SPBUrlHelper.Action("ListTopicMicroBlogThreads", "MobileMicroBlog", new { keyWord = topic.UrlEncode() });
            else
                return Web.SPBUrlHelper.Action("SearchMicroBlogs", "MicroBlog", new { keyWord = topic.UrlEncode() });
        }

        /// <summary>
        /// Points at TopicUrl.ashx with the URL-encoded topic and the mode as an integer, matching
        /// the topic and mode parameters that MicroBlogTopicUrlHandler reads before redirecting.
        /// </summary>
        public static string TopicUrl(this SpaceBuilder.Common.SiteUrls siteUrls, string topic,int mode)
        {
            return WebUtils.ResolveUrl(string.Format("~/Services/MicroBlog/TopicUrl.ashx?topic={0}&mode={1}",topic.UrlEncode(),mode));
        }
    }
}
