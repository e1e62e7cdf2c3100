/*
 * Holds one site-wide shared item: a URL with its salt, a subject, body and thumbnail, a media
 * type, an owning application, and counters for hits, comments, backers, dissenters and sharing
 * users. It can be filled from a parsed UrlInfo or built empty. The type name it shows comes from
 * the media-type parser when a media type is set, and from the owning application otherwise. The
 * player URL and the source content's user ID and author are kept in the inherited extended
 * attributes as strings under fixed keys.
 */
using System;

using SpaceBuilder.Common;
using SpaceBuilder.Utils;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// 概述公共主题的实体类。
    /// </summary>
    [Serializable]
    public class ShareThread : ExtendedAttributes
    {
        #region Persistence Properties

        /// <summary>
        /// Backing fields for the persisted values; the properties over them are plain get/set with
        /// no checks or derived logic.
        /// </summary>
        int _ThreadID;
        string _URL;
        string _URLSalt;
        int _UserID;
        string _Author;
        string _Subject;
        string _Body;
        string _ThumbnailUrl;
        AuditingStatuses _AuditingStatus;
        PrivacyStatuses _PrivacyStatus;
        int _SiteCategoryID;
        MediaTypes _MediaType;
        int _ApplicationID;
        DateTime _DateCreated;
        /// <summary>
        /// Hits and sharing users each come in total, day and stage forms; these are plain storage,
        /// and nothing in this class increments or resets them.
        /// </summary>
        int _HitTimes;
        int _DayHitTimes;
        int _StageHitTimes;
        int _CommentCount;
        int _BackerCount;
        int _DissenterCount;
        int _UserCount;
        int _DayUserCount;
        int _StageUserCount;
        /// <summary>
        /// 分享唯一编号
        /// </summary>
        /// <value></value>
        public int ThreadID
        {
            get { return _ThreadID; }
            set { _ThreadID = value; }
        }
        /// <summary>
        /// 分享的URL
        /// </summary>
        /// <value></value>
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        /// <summary>
        /// URL盐
        /// </summary>
        /// <value></value>
        public string URLSalt
        {
            get { return _URLSalt; }
            set { _URLSalt = value; }
        }
        /// <summary>
        /// 分享者的用户编号
        /// </summary>
        /// <value></value>
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }
        /// <summary>
        /// 作者
        /// </summary>
        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }
        /// <summary>
        /// 标题
        /// </summary>
        /// <value></value>
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        /// <summary>
        /// 正文
        /// </summary>
        /// <value></value>
        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }
        /// <summary>
        /// 缩略图
        /// </summary>
        /// <value></value>
        public string ThumbnailUrl
        {
            get { return _ThumbnailUrl; }
            set { _ThumbnailUrl = value; }
        }
        /// <summary>
        /// 审计状态
        /// </summary>
        /// <value></value>
        public AuditingStatuses AuditingStatus
        {
            get { return _AuditingStatus; }
            set { _AuditingStatus = value; }
        }
        /// <summary>
        /// 隐私保护的状态
        /// </summary>
        /// <value></value>
        public PrivacyStatuses PrivacyStatus
        {
            get { return _PrivacyStatus; }
            set { _PrivacyStatus = value; }
        }
        /// <summary>
        /// 分享类型的编号
        /// </summary>
        /// <value></value>
        public int SiteCategoryID
        {
            get { return _SiteCategoryID; }
            set { _SiteCategoryID = value; }
        }
        /// <summary>
        /// 媒体类型的编号（由此可以得到相关媒体的解析器编号）
        /// </summary>
        /// <value></value>
        public MediaTypes MediaType
        {
            get { return _MediaType; }
            set { _MediaType = value; }
        }
        /// <summary>
        /// 应用程序编号
        /// </summary>
        /// <value></value>
        public int ApplicationID
        {
            get { return _ApplicationID; }
            set { _ApplicationID = value; }
        }
        /// <summary>
        /// 创建日期
        /// </summary>
        /// <value></value>
        public DateTime DateCreated
        {
            get { return _DateCreated; }
            set { _DateCreated = value; }
        }
        /// <summary>
        /// 总计点击的次数
        /// </summary>
        /// <value></value>
        public int HitTimes
        {
            get { return _HitTimes; }
            set { _HitTimes = value; }
        }
        /// <summary>
        /// 今日点击的次数
        /// </summary>
        /// <value></value>
        public int DayHitTimes
        {
            get { return _DayHitTimes; }
            set { _DayHitTimes = value; }
        }
        /// <summary>
        /// 本周点击的次数
        /// </summary>
        /// <value></value>
        public int StageHitTimes
        {
            get { return _StageHitTimes; }
            set { _StageHitTimes = value; }
        }
        /// <summary>
        /// 留言总数
        /// </summary>
        /// <value></value>
        public int CommentCount
        {
            get { return _CommentCount; }
            set { _CommentCount = value; }
        }
        /// <summary>
        /// 支持总数
        /// </summary>
        /// <value></value>
        public int BackerCount
        {
            get { return _BackerCount; }
            set { _BackerCount = value; }
        }
        /// <summary>
        /// 反对总数
        /// </summary>
        /// <value></value>
        public int DissenterCount
        {
            get { return _DissenterCount; }
            set { _DissenterCount = value; }
        }
        /// <summary>
        /// 分享总数
        /// </summary>
        /// <value></value>
        public int UserCount
        {
            get { return _UserCount; }
            set { _UserCount = value; }
        }
        /// <summary>
        /// 今日分享的总数
        /// </summary>
        /// <value></value>
        public int DayUserCount
        {
            get { return _DayUserCount; }
            set { _DayUserCount = value; }
        }
        /// <summary>
        /// 本周分享的总数
        /// </summary>
        /// <value></value>
        public int StageUserCount
        {
            get { return _StageUserCount; }
            set { _StageUserCount = value; }
        }
        #endregion

        #region Constructed Method
        /// <summary>
        /// 构造一个公共主题类的实例
        /// </summary>
        /// <param name="urlInfo"></param>
        public ShareThread(UrlInfo urlInfo)
        {
            // Copies only what the URL parser produced. ThreadID, UserID, Author, ApplicationID,
            // DateCreated and all counters keep their type defaults until the caller sets them;
            // DateCreated, for example, stays DateTime.MinValue.
            this.Subject = urlInfo.Subject;
            this.Body = urlInfo.Body;
            this.ThumbnailUrl = urlInfo.ThumbnailUrl;
            this.URL = urlInfo.URL;
            this.URLSalt = urlInfo.UrlSalt;
            this.MediaType = urlInfo.MediaType;
            // PlayerUrl has no backing field; this assignment goes through its setter and writes
            // the extended attribute under the PlayerUrl key.
            this.PlayerUrl = urlInfo.PlayUrl; 
        }
        /// <summary>
        /// 构造一个公共主题类的实例
        /// </summary>
        public ShareThread()
        {
        }
        #endregion

        #region Attributes

        /// <summary>
        /// 类型名称
        /// </summary>
        public string ShareTypeName
        {
            get
            {
                // A media type above zero selects the parser's name in the site's default
                // language. For example, a MediaType of 0 skips the parser and falls back to the
                // application's name.
                if (this.MediaType > 0)
                {
                    return UrlParserFactory.Instance().GetMultilingualMediaTypeName((int)this.MediaType, SiteSettingsManager.GetSiteSettings().DefaultLanguage);
                }
                else
                {
                    // Returns an empty string when GetApplication finds no application for
                    // ApplicationID; ApplicationName is used only in this fallback branch.
                    Application app = Applications.GetApplication(this.ApplicationID);
                    if (app != null)
                        return app.ApplicationName;
                    else
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// 获得指定语系的多语言类型名.
        /// </summary>
        /// <param name="languageCode">语系代码.</param>
        /// <returns>返回指定语系的多语言类型名.</returns>
        public string GetMultilingualShareTypeName(string languageCode)
        {
            // Branches the same way as ShareTypeName, but the caller chooses the language, and the
            // application fallback returns the multilingual application name for that language
            // instead of ApplicationName.
            if (this.MediaType > 0)
            {
                return UrlParserFactory.Instance().GetMultilingualMediaTypeName((int)this.MediaType, languageCode);
            }
            else
            {
                Application app = Applications.GetApplication(this.ApplicationID);
                if (app != null)
                    return app.GetMultilingualApplicationName(languageCode);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// 播放器Url
        /// </summary>
        public string PlayerUrl
        {
            // An unset player URL reads as an empty string; the setter stores the value's ToString
            // form.
            get { return GetString("PlayerUrl", string.Empty); }
            set { this.SetExtendedAttribute("PlayerUrl", value.ToString()); }
        }
        /// <summary>
        /// 源内容的用户编号
        /// </summary>
        public int ContentUserID
        {
            // The source content's user ID and author are kept apart from the sharer's UserID and
            // Author; unset values read as 0 and an empty string.
            get { return GetInt("ContentUserID", 0); }
            set { this.SetExtendedAttribute("ContentUserID", value.ToString()); }
        }
        /// <summary>
        /// 源内容的作者
        /// </summary>
        public string ContentAuthor
        {
            get { return GetString("ContentAuthor", string.Empty); }
            set { this.SetExtendedAttribute("ContentAuthor", value.ToString()); }
        }
        #endregion  
    }
}
