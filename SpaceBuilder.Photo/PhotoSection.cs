/*
 * Holds one photo section's settings and statistics. Plain fields cover the owner, name, dates,
 * most recent thread and counters, while the options are named string entries kept by the
 * ExtendedAttributes base. Option getters parse the stored text or fall back to a fixed default
 * when it is empty. Setters write the value's ToString() form, which those getters parse back. The
 * two date getters fill in the current time on first read, and DisplayExifProperties keeps its
 * parsed array in a field.
 */
using System;

using System.Xml.Serialization;
using System.Security.Permissions;

using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    [Serializable]
    public class PhotoSection : ExtendedAttributes
    {
        /// <summary>
        /// 0 means no owner; Owner returns null for this and for any negative value.
        /// </summary>
        private int ownerUserID = 0;

        private String sectionName = String.Empty;
        private String description = String.Empty;

        private bool isActive = true;

        private bool enableSearch = true;


        /// <summary>
        /// MinValue marks a date as unset, and the getters below replace it.
        /// </summary>
        private DateTime dateCreated = DateTime.MinValue;
        private DateTime mostRecentPostDate = DateTime.MinValue;

        private int mostRecentThreadID = 0;
        private String mostRecentThreadSubject = String.Empty;
        private String mostRecentThreadSummary = String.Empty;

        private int photoCount = 0;
        private int commentCount = 0;

        private int points = 0;

        private int hitTimes = 0;
        private int stageHitTimes = 0;

        public int OwnerUserID
        {
            get { return ownerUserID; }
            set { this.ownerUserID = value; }
        }

        public String SectionName
        {
            get { return sectionName; }
            set { sectionName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { this.isActive = value; }
        }

        public bool EnableSearch
        {
            get { return this.enableSearch; }
            set { this.enableSearch = value; }
        }

        public DateTime DateCreated
        {
            get
            {
                // The first read of an unset value stores the local current time, so later reads
                // return that same moment; setting MinValue again re-arms this.
                if (dateCreated == DateTime.MinValue)
                    dateCreated = DateTime.Now;
                return dateCreated;
            }
            set { this.dateCreated = value; }
        }

        public DateTime MostRecentPostDate
        {
            get
            {
                // Works like DateCreated: an unset value becomes the time of the first read.
                if (mostRecentPostDate == DateTime.MinValue)
                    mostRecentPostDate = DateTime.Now;
                return mostRecentPostDate;
            }
            set { this.mostRecentPostDate = value; }
        }

        public int MostRecentThreadID
        {
            get { return this.mostRecentThreadID; }
            set { this.mostRecentThreadID = value; }
        }

        public String MostRecentThreadSubject
        {
            get { return mostRecentThreadSubject; }
            set { this.mostRecentThreadSubject = value; }
        }

        public string MostRecentThreadSummary
        {
            get { return mostRecentThreadSummary; }
            set { this.mostRecentThreadSummary = value; }
        }

        public int PhotoCount
        {
            get { return photoCount; }
            set { this.photoCount = value; }
        }

        public int CommentCount
        {
            get { return commentCount; }
            set { this.commentCount = value; }
        }

        public int Points
        {
            get { return this.points; }
            set { this.points = value; }
        }

        public int HitTimes
        {
            get { return this.hitTimes; }
            set { this.hitTimes = value; }
        }

        public int StageHitTimes
        {
            get { return this.stageHitTimes; }
            set { this.stageHitTimes = value; }
        }

        public User Owner 
        {
            get
            {
                // The user is looked up on every read through Users.GetUser with false and is not
                // kept in this object.
                if (ownerUserID > 0)
                    return Users.GetUser(ownerUserID, false);
                else
                    return null;
            }
        }

        /// <summary>
        /// Null until the first read; after that, the getter returns this array without reading the
        /// attribute again.
        /// </summary>
        private string[] displayExifProperties = null;
        public string[] DisplayExifProperties
        {
            get
            {
                if (displayExifProperties == null)
                {
                    // Stored text is used only when it is non-empty and contains a colon. It is
                    // split on commas, so "A:1,B:2" yields two entries.
                    if (GetExtendedAttribute("DisplayExifProperties") != String.Empty && GetExtendedAttribute("DisplayExifProperties").IndexOf(":") != -1)
                    {
                        displayExifProperties = 
                        GetExtendedAttribute("DisplayExifProperties").Split(',');
                    }
                    else
                    {
                        // The fallback is six entries, each made of the ExifDirectory type's full
                        // name, a colon and a number. It is kept in the field only and not written
                        // to the attribute.
                        displayExifProperties = new String[6];
                        displayExifProperties[0] = typeof(MiroVel.ImageMetadata.Exif.ExifDirectory).FullName + ":" + 272;
                        displayExifProperties[1] = typeof(MiroVel.ImageMetadata.Exif.ExifDirectory).FullName + ":" + 36867;
                        displayExifProperties[2] = typeof(MiroVel.ImageMetadata.Exif.ExifDirectory).FullName + ":" + 33434;
                        displayExifProperties[3] = typeof(MiroVel.ImageMetadata.Exif.ExifDirectory).FullName + ":" + 37378;
                        displayExifProperties[4] = typeof(MiroVel.ImageMetadata.Exif.ExifDirectory).FullName + ":" + 37386;
                        displayExifProperties[5] = typeof(MiroVel.ImageMetadata.Exif.ExifDirectory).FullName + ":" + 37385;
                    }
                }
                return displayExifProperties;
            }
            set
            {
                // Updates the cached array and the comma-joined attribute together, so the getter
                // and stored text agree.
                this.displayExifProperties = value;
                SetExtendedAttribute("DisplayExifProperties", String.Join(",",value));
            }
        }

        public bool EnableRss
        {
            // GetBool is given true as the fallback.
            get { return GetBool("EnableRss", true); }
            set { SetExtendedAttribute("EnableRss", value.ToString()); }
        }

        public bool EnableTrackbacks
        {
            get { return GetBool("EnableTrackbacks", true); }
            set { SetExtendedAttribute("EnableTrackbacks", value.ToString()); }
        }



        /// <summary>
        /// 此相册内图片的排序方式
        /// </summary>
        public PhotoSortBy ThreadSortBy
        {
            get 
            {
                // An empty attribute gives MostRecent. Other text must be a PhotoSortBy member
                // name in exact case, or Enum.Parse throws; the setter's ToString() writes such a
                // name.
                string v = GetExtendedAttribute("ThreadSortBy");
                if (v != String.Empty)
                    return (PhotoSortBy)Enum.Parse(typeof(PhotoSortBy), v);
                else
                    return PhotoSortBy.MostRecent;
            }
            set { SetExtendedAttribute("ThreadSortBy", value.ToString()); }
        }

        /// <summary>
        /// ThreadSortBy的排序次序
        /// </summary>
        public SortOrder ThreadSortOrder
        {
            get
            {
                // An empty attribute gives Desc, and parsing follows the same exact-name rule as
                // ThreadSortBy.
                string v = GetExtendedAttribute("ThreadSortOrder");
                if (v != String.Empty)
                    return (SortOrder)Enum.Parse(typeof(SortOrder), v);
                else
                    return SortOrder.Desc;
            }
            set { SetExtendedAttribute("ThreadSortOrder", value.ToString()); }
        }

        /// <summary>
        /// 是否允许评论
        /// </summary>
        public bool EnableComments
        {
            get
            {
                // Boolean.Parse accepts "True" or "False" in any case, which is what the setter
                // writes, and throws FormatException on other text. Empty text means true.
                string v = GetExtendedAttribute("EnableComments");
                if (v != String.Empty)
                    return Boolean.Parse(v);
                else
                    return true;
            }
            set { SetExtendedAttribute("EnableComments", value.ToString()); }
        }

        /// <summary>
        /// 评论是否需要版主检查
        /// </summary>
        public bool ModerateComments 
        {
            get
            {
                // Unlike the neighbouring options, an empty value here means false.
                string v = GetExtendedAttribute("ModerateComments");
                if (v != String.Empty)
                    return Boolean.Parse(v);
                else
                    return false;
            }
            set { SetExtendedAttribute("ModerateComments", value.ToString()); }
        }

        /// <summary>
        /// 是否允许评分
        /// </summary>
        public bool EnableRatings
        {
            get
            {
                // Empty means true; stored text is parsed as in EnableComments.
                string v = GetExtendedAttribute("EnableRatings");
                if (v != String.Empty)
                    return Boolean.Parse(v);
                else
                    return true;
            }
            set { SetExtendedAttribute("EnableRatings", value.ToString()); }
        }

        /// <summary>
        /// 是否允许显示Exif信息
        /// </summary>
        public bool EnableExif
        {
            get
            {
                // Empty means true; stored text is parsed as in EnableComments.
                string v = GetExtendedAttribute("EnableExif");
                if (v != String.Empty)
                    return Boolean.Parse(v);
                else
                    return true;
            }
            set { SetExtendedAttribute("EnableExif", value.ToString()); }
        }

        /// <summary>
        /// 允许匿名发图
        /// </summary>
        public bool EnableAnonymousPosting
        {
            get
            {
                // GetBool is given true as the fallback.
                return GetBool("EnableAnonymousPosting", true);
            }
            set
            {
                SetExtendedAttribute("EnableAnonymousPosting", value.ToString());
            }
        }      

        /// <summary>
        /// 给用户发图时赋默认值
        /// </summary>
        public PrivacyStatuses DefaultPrivacyStatus
        {
            get
            {
                // The attribute is named "PrivacyStatus" and falls back to the text of Public. The
                // false argument makes Enum.Parse case-sensitive, so stored text must match a
                // member name exactly.
                return (PrivacyStatuses)Enum.Parse(typeof(PrivacyStatuses), GetString("PrivacyStatus", PrivacyStatuses.Public.ToString()), false);
            }
            set
            {
                SetExtendedAttribute("PrivacyStatus", value.ToString());
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string DefaultPrivacyPassword
        {
            get
            {
                // Stored under the attribute name "Password", with an empty string when unset.
                return GetString("Password", String.Empty);
            }
            set
            {
                SetExtendedAttribute("Password", value);
            }
        }
    }
}
