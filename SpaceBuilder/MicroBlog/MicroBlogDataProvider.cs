using System;
using System.Data;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// Store of the micro-blog's posts, topics and short links. One instance is built by the
    /// static constructor from the "MicroBlogDataProvider" entry in SPBConfig providers.
    /// </summary>
    public abstract class MicroBlogDataProvider
    {
        public static readonly string MicroBlogDataProviderName = "MicroBlogDataProvider";
        private static MicroBlogDataProvider _defaultInstance = null;

        static MicroBlogDataProvider()
        {
            _defaultInstance = DataProviders.CreateInstance(SPBConfig.Instance().Providers[MicroBlogDataProviderName]) as MicroBlogDataProvider;
        }

        public static MicroBlogDataProvider Instance()
        {
            return _defaultInstance;
        }

        #region abstract methods
        /// <summary>
        /// The post, or null.
        /// </summary>
        public abstract MicroBlogThread GetThread(int threadID);

        /// <summary>
        /// The ID of the topic with this text (in any letter case), or 0.
        /// </summary>
        public abstract int GetTopicIDByTopic(string topic);

        /// <summary>
        /// Stores the topic unless one with its text is stored, and sets its TopicID to the
        /// stored topic's.
        /// </summary>
        public abstract void CreateTopic(MicroBlogTopic topic);

        /// <summary>
        /// The short link with this alias, or null.
        /// </summary>
        public abstract UrlInfo GetUrlInfo(string alias);

        /// <summary>
        /// Stores the short link unless its URL is stored already, and returns the stored link.
        /// </summary>
        public abstract UrlInfo CreateUrlInfo(UrlInfo urlInfo);
        #endregion

        #region static methods
        public static MicroBlogThread PopulateThreadFromIDataReader(IDataReader dr)
        {
            MicroBlogThread thread = new MicroBlogThread();
            thread.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            thread.UserID = Convert.ToInt32(dr["UserID"]);
            thread.OwnerUserID = Convert.ToInt32(dr["OwnerUserID"]);
            thread.Body = Convert.ToString(dr["Body"]);
            thread.LinkBody = Convert.ToString(dr["LinkBody"]);
            thread.ForwardBody = Convert.ToString(dr["ForwardBody"]);
            thread.UserDataBody = Convert.ToString(dr["UserDataBody"]);
            thread.ThumbnailUrl = Convert.ToString(dr["ThumbnailUrl"]);
            thread.PlayUrl = Convert.ToString(dr["PlayUrl"]);
            thread.HasPhoto = Convert.ToBoolean(dr["HasPhoto"]);
            thread.HasVideo = Convert.ToBoolean(dr["HasVideo"]);
            thread.HasMusic = Convert.ToBoolean(dr["HasMusic"]);
            thread.PostMode = (PostModes)Convert.ToInt32(dr["PostMode"]);
            return thread;
        }

        public static UrlInfo PopulateUrlInfoFromIDataReader(IDataReader dr)
        {
            UrlInfo urlInfo = new UrlInfo();
            urlInfo.Alias = Convert.ToString(dr["Alias"]);
            urlInfo.URL = Convert.ToString(dr["URL"]);
            urlInfo.UrlSalt = Convert.ToString(dr["UrlSalt"]);
            urlInfo.MediaType = (MediaTypes)Convert.ToInt32(dr["MediaType"]);
            urlInfo.ThumbnailUrl = Convert.ToString(dr["ThumbnailUrl"]);
            urlInfo.PlayUrl = Convert.ToString(dr["PlayUrl"]);
            return urlInfo;
        }
        #endregion
    }
}
