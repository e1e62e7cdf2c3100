/*
 * Holds the photo module's settings, built from the attributes and an attachmentSettings child of
 * one XML element and then read as properties. The constructor first hands the element to the base
 * configuration. It then overwrites a field's default for each attribute it finds, and fields with
 * no matching attribute keep their initializers. Seven image sizes each pair a width, a height and
 * an optional quality with an ImageSettings object that is built lazily, and a non-positive
 * per-size quality falls back to the shared Quality. Instance() fetches the shared object
 * registered under "Photo", and the quota helpers turn the numeric limits into display strings.
 */
using System;
using System.Xml.Linq;
using System.Web;
using SpaceBuilder.Utility;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;
using System.Xml.Serialization;
using System.Web.Security;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Many properties have public setters. The get-only ones (SiteCategoryRequired,
    /// EableUserEntrySiteCategory, EnableAutoCreate and the four per-page counts) change only
    /// through the XML given to the constructor.
    /// </summary>
    [Serializable]
    public class PhotoConfiguration : ApplicationConfiguration
    {
        /// <summary>
        /// These defaults hold only when the element lacks the matching attribute. If the attribute
        /// is present but unparsable, the field ends up false, because bool.TryParse writes false
        /// to its out argument on failure.
        /// </summary>
        private bool autoCreatePhotoSection = true;
        private bool allowEncodedUnicodeCharsInMetadata = true;

        /// <summary>
        /// Every per-size quality getter returns this value whenever its own field is zero or
        /// negative, so changing it moves every unset size at once. The constructor reads no
        /// attribute for it, and the setter does no range check.
        /// </summary>
        private int quality = 80;
        private int maxImageWidth = -1;
        private int maxImageHeight = -1;
        /// <summary>
        /// The constructor reads neither quota, so both stay at -1 unless code assigns them through
        /// the property setters. Those setters keep the stored value at -1 or above.
        /// </summary>
        private int imageQuota = -1;
        private int diskQuota = -1;
        private bool enableViweOriginalPhoto = true;

        /// <summary>
        /// The constructor reads neither RSS value from the XML, so only their setters change the
        /// 90-second and 50-item defaults.
        /// </summary>
        private int _rssCacheWindowInSeconds = 90;
        private int _rssDefaultThreadsPerFeed = 50;

        public int Quality
        {
            get
            {
                return quality;
            }
            set
            {
                quality = value;
            }
        }
        public bool AutoCreatePhotoSection
        {
            get
            {
                return autoCreatePhotoSection;
            }
            set
            {
                autoCreatePhotoSection = value;
            }
        }
        public bool AllowEncodedUnicodeCharsInMetadata
        {
            get
            {
                return allowEncodedUnicodeCharsInMetadata;
            }
            set
            {
                allowEncodedUnicodeCharsInMetadata = value;
            }
        }

        /// <summary>
        /// 缓存时间窗口，默认90秒.
        /// </summary>
        public int RssCacheWindowInSeconds
        {
            get
            {
                return _rssCacheWindowInSeconds;
            }
            set
            {
                _rssCacheWindowInSeconds = value;
            }
        }

        /// <summary>
        /// 指定抓取的RSS返回的来自外部的最新贴子的数量.
        /// </summary>
        public int RssDefaultThreadsPerFeed
        {
            get
            {
                return _rssDefaultThreadsPerFeed;
            }
            set
            {
                _rssDefaultThreadsPerFeed = value;
            }
        }

        /// <summary>
        /// 频道可用磁盘空间限制, 以K为单位, -1表示不限, 0表示不可用
        /// </summary>
        public int DiskQuota
        {
            get
            {
                return diskQuota;
            }
            set
            {
                // Any value below -1 collapses to -1. For example, assigning -7 stores -1, so
                // every negative input reads back as the single "no limit" marker that
                // GetFormattedDiskQuota turns into an empty string.
                if (value < -1) value = -1;
                diskQuota = value;
            }
        }

        /// <summary>
        /// 频道能够管理的相片数量限制, -1表示不限, 0表示不可用
        /// </summary>
        public int ImageQuota
        {
            get
            {
                return imageQuota;
            }
            set
            {
                // Same clamp as DiskQuota: -3 is stored as -1, while 0 and positive counts are
                // kept as given.
                if (value < -1) value = -1;
                imageQuota = value;
            }
        }

        /// <summary>
        /// 在相片详细页面显示原始文件的选项
        /// </summary>
        public bool EnableViweOriginalPhoto
        {
            get
            {
                return enableViweOriginalPhoto;
            }
            set
            {
                enableViweOriginalPhoto = value;
            }
        }

        /// <summary>
        /// 系统分类级别 -- 新键时用
        /// </summary>
        private int _siteCategoryLevel = 1;

        /// <summary>
        /// 系统分类级别 -- 新键时用
        /// </summary>
        public int SiteCategoryLevel
        {
            get
            {
                return _siteCategoryLevel;
            }
            set
            {
                _siteCategoryLevel = value;
            }
        }

        /// <summary>
        /// 系统分类是否必须（默认不是必须的）--新建时用 
        /// </summary>
        private bool _siteCategoryRequired = false;

        /// <summary>
        /// 系统分类是否必须（默认不是必须的）--新建时用
        /// </summary>
        public bool SiteCategoryRequired
        {
            // There is no setter, so this changes only through the siteCategoryRequired attribute;
            // it is false when the attribute is absent.
            get
            {
                return _siteCategoryRequired;
            }
        }

        /// <summary>
        /// Read through EableUserEntrySiteCategory, which has no setter; only the
        /// enableUserEntrySiteCategory attribute changes it.
        /// </summary>
        private bool _enableUserEntrySiteCategory = true;


        public bool EableUserEntrySiteCategory
        {
            get { return _enableUserEntrySiteCategory; }
        }

        /// <summary>
        /// The minimum and maximum bounds are stored independently, with defaults of 1 to 200 for
        /// titles and 1 to 50000 for bodies. The XML or the setters can change either end alone.
        /// </summary>
        private int minLengthForTitle = 1;

        public int MinLengthForTitle
        {
            get { return minLengthForTitle; }
            set { minLengthForTitle = value; }
        }
        private int maxLengthForTitle = 200;

        public int MaxLengthForTitle
        {
            get { return maxLengthForTitle; }
            set { maxLengthForTitle = value; }
        }

        private int minLengthForBody = 1;

        public int MinLengthForBody
        {
            get { return minLengthForBody; }
            set { minLengthForBody = value; }
        }

        private int maxLengthForBody = 50000;

        public int MaxLengthForBody
        {
            get { return maxLengthForBody; }
            set { maxLengthForBody = value; }
        }

        /// <summary>
        /// The constructor does not parse this excerpt limit, so the 10000 default changes only
        /// through the setter.
        /// </summary>
        private int maxLengthForExcerpt = 10000;

        public int MaxLengthForExcerpt
        {
            get { return maxLengthForExcerpt; }
            set { maxLengthForExcerpt = value; }
        }

        //
        //热帖及热帖的标准
        //

        private int _PopularPostLevelPosts = 15;

        /// <summary>
        /// The defaults are 15 posts, 200 views and 3 days. This class only stores these
        /// thresholds, and none of them is read from the XML.
        /// </summary>
        public int PopularPostLevelPosts
        {
            get { return _PopularPostLevelPosts; }
            set { _PopularPostLevelPosts = value; }
        }

        private int _PopularPostLevelViews = 200;

        public int PopularPostLevelViews
        {
            get { return _PopularPostLevelViews; }
            set { _PopularPostLevelViews = value; }
        }

        private int _PopularPostLevelDays = 3;

        public int PopularPostLevelDays
        {
            get { return _PopularPostLevelDays; }
            set { _PopularPostLevelDays = value; }
        }

        /// <summary>
        /// 是否允许重复发帖
        /// </summary>
        private bool _EnableDuplicatePosts = false;

        /// <summary>
        /// The constructor does not parse this flag or the 15-minute interval below; both change
        /// only through their setters.
        /// </summary>
        public bool EnableDuplicatePosts
        {
            get
            {
                return _EnableDuplicatePosts;
            }
            set
            {
                _EnableDuplicatePosts = value;
            }
        }


        private int _DuplicatePostIntervalInMinutes = 15;

        public int DuplicatePostIntervalInMinutes
        {
            get { return _DuplicatePostIntervalInMinutes; }
            set { _DuplicatePostIntervalInMinutes = value; }
        }

        /// <summary>
        /// Get-only counts with defaults of 9, 10 and 10. Their backing fields are declared further
        /// down and set from the sildePhotosPerPage, photosPerPage and wallphotosPerPage
        /// attributes.
        /// </summary>
        public int SildePhotosPerPage
        {
            get
            {
                return sildePhotosPerPage;
            }
        }

        public int PhotosPerPage
        {
            get
            {
                return photosPerPage;
            }
        }

        public int WallPhotosPerPage
        {
            get
            {
                return wallphotosPerPage;
            }
        }

        private int sildePhotosPerPage = 9;
        private int photosPerPage = 10;
        private int wallphotosPerPage = 10;

        /// <summary>
        /// This starts null but is never null once the constructor returns. The watermark-aware
        /// image getters read EnableWatermark from it without a null check.
        /// </summary>
        private PhotoAttachmentSettings _fileSettings = null;

        public PhotoAttachmentSettings AttachmentSettings
        {
            get
            {
                return _fileSettings;
            }
            set
            {
                _fileSettings = value;
            }
        }


        /// <summary>
        /// Filled from an attribute spelled "CommentsPerPage" with a capital C. XML attribute names
        /// are case-sensitive, so "commentsPerPage" would be ignored and 50 kept.
        /// </summary>
        private int commentsPerPage = 50;

        public int CommentsPerPage
        {
            get
            {
                return commentsPerPage;
            }
        }

        /// <summary>
        /// 格式化频道可用磁盘空间限制
        /// </summary>
        public string GetFormattedDiskQuota()
        {
            // Formats the current DiskQuota with the overload below, so the clamp in the setter
            // has already been applied.
            return GetFormattedDiskQuota(this.DiskQuota);
        }


        /// <summary>
        /// 格式化频道可用磁盘空间限制
        /// </summary>
        public string GetFormattedDiskQuota(int diskQuota)
        {
            // The value is treated as kilobytes and shown in whole megabytes by integer division.
            // For example, -1 gives "", 0 gives "0", 2048 gives "2", and 1000 gives "0" because
            // the fraction is dropped.
            if (diskQuota < 0) return string.Empty;
            else if (diskQuota == 0) return diskQuota.ToString();
            else return (diskQuota / 1024).ToString();
        }

        /// <summary>
        /// 格式化频道能够管理的相片数量限制
        /// </summary>
        public string GetFormattedImageQuota()
        {
            // Formats the current ImageQuota with the overload below.
            return GetFormattedImageQuota(this.ImageQuota);
        }

        /// <summary>
        /// 格式化频道能够管理的相片数量限制
        /// </summary>
        public string GetFormattedImageQuota(int imageQuota)
        {
            // Unlike the disk quota, there is no unit conversion. For example, -1 gives "", 0
            // gives "0" and 25 gives "25".
            if (imageQuota < 0) return string.Empty;
            else return imageQuota.ToString();
        }


        public static PhotoConfiguration Instance()
        {
            // Looks up the entry keyed "Photo" in the shared ApplicationConfigurations registry.
            // The "as" cast returns null instead of throwing when that entry is missing or is some
            // other configuration type, so callers must allow for null.
            return ApplicationConfigurations.Instance().GetConfig("Photo") as PhotoConfiguration;
        }

        #region private fields

        /// <summary>
        /// This is exposed only through the get-only EnableAutoCreate, so the enableAutoCreate
        /// attribute is its sole source.
        /// </summary>
        private bool _enableAutoCreate = true;

        /// <summary>
        /// Each size group has a cache slot, a width, a height and a quality. A quality of -1 means
        /// "use the shared Quality". The cache slot stays null until the matching ImageSettings
        /// getter first runs, and from then on it holds whatever values were current at that
        /// moment.
        /// </summary>
        private ImageSettings iconImageSetting = null;
        private int iconX = 75;
        private int iconY = 75;
        private int iconQuality = -1;

        private ImageSettings thumbnailImageSettings = null;
        private int thumbnailX = 100;
        private int thumbnailY = 100;
        private int thumbnailQuality = -1;

        private ImageSettings secondaryThumbnailImageSettings = null;
        private int secondaryThumbnailX = 240;
        private int secondaryThumbnailY = 240;
        private int secondaryThumbnailQuality = -1;

        private ImageSettings detailsImageSettings = null;
        private int photoDetailsX = 500;
        private int photoDetailsY = 500;
        private int photoDetailsQuality = -1;

        private ImageSettings largeImageSettings = null;
        private int largeX = 800;
        private int largeY = 800;
        private int largeQuality = -1;

        private ImageSettings slideshowImageSettings = null;
        private int slideshowX = 500;
        private int slideshowY = 500;
        private int slideShowQuality = -1;

        private ImageSettings channelSlideshowImageSettings = null;
        private int channelSlideshowX = 320;
        private int channelSlideshowY = 240;
        private int channelSlideShowQuality = -1;


        #endregion private fields

        /// <summary>
        /// The base constructor runs first with the same element. After that, each attribute below
        /// is optional and only overrides the matching field initializer.
        /// </summary>
        public PhotoConfiguration(XElement xElement)
            : base(xElement)
        {
            // With a null element, all parsing is skipped and every field keeps its default. The
            // block after it still supplies a default AttachmentSettings.
            if (xElement != null)
            {
                XAttribute attr = xElement.Attribute("allowEncodedUnicodeCharsInMetadata");
                // Each TryParse writes straight into its field. A present but malformed value,
                // such as "yes" for a bool or "ten" for an int, replaces the default with false or
                // 0 rather than leaving it alone.
                if (attr != null) bool.TryParse(attr.Value, out allowEncodedUnicodeCharsInMetadata);

                attr = xElement.Attribute("enableViweOriginalPhoto");
                if (attr != null) bool.TryParse(attr.Value, out enableViweOriginalPhoto);

                attr = xElement.Attribute("autoCreatePhotoSection");
                if (attr != null) bool.TryParse(attr.Value, out autoCreatePhotoSection);

                attr = xElement.Attribute("siteCategoryLevel");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this._siteCategoryLevel);

                attr = xElement.Attribute("siteCategoryRequired");
                if (attr != null) bool.TryParse(attr.Value, out this._siteCategoryRequired);

                attr = xElement.Attribute("enableUserEntrySiteCategory");
                if (attr != null) bool.TryParse(attr.Value, out this._enableUserEntrySiteCategory);

                attr = xElement.Attribute("minLengthForTitle");
                if (attr != null) int.TryParse(attr.Value, out this.minLengthForTitle);

                attr = xElement.Attribute("maxLengthForTitle");
                if (attr != null) int.TryParse(attr.Value, out this.maxLengthForTitle);

                attr = xElement.Attribute("minLengthForBody");
                if (attr != null) int.TryParse(attr.Value, out this.minLengthForBody);

                attr = xElement.Attribute("maxLengthForBody");
                if (attr != null) int.TryParse(attr.Value, out this.maxLengthForBody);

                attr = xElement.Attribute("sildePhotosPerPage");
                if (attr != null) int.TryParse(attr.Value, out this.sildePhotosPerPage);

                attr = xElement.Attribute("photosPerPage");
                if (attr != null) int.TryParse(attr.Value, out this.photosPerPage);

                attr = xElement.Attribute("wallphotosPerPage");
                if (attr != null) int.TryParse(attr.Value, out this.wallphotosPerPage);

                // The capital C here must match the XML exactly, since attribute lookup by name is
                // case-sensitive.
                attr = xElement.Attribute("CommentsPerPage");
                if (attr != null) int.TryParse(attr.Value, out this.commentsPerPage);




                // The dimension fields are set here, before any ImageSettings getter can run, so
                // the first cached object for each size picks up the configured sizes.
                attr = xElement.Attribute("iconX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.iconX);

                attr = xElement.Attribute("iconY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.iconY);

                attr = xElement.Attribute("iconQuality");
                // A configured quality of 0 or below is stored as given, but the matching Quality
                // getter then falls back to the shared Quality. For example, iconQuality="0" makes
                // IconQuality return 80.
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.iconQuality);

                attr = xElement.Attribute("thumbnailX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.thumbnailX);

                attr = xElement.Attribute("thumbnailY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.thumbnailY);

                attr = xElement.Attribute("thumbnailQuality");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.thumbnailQuality);


                attr = xElement.Attribute("secondaryThumbnailX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.secondaryThumbnailX);

                attr = xElement.Attribute("secondaryThumbnailY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.secondaryThumbnailY);

                attr = xElement.Attribute("secondaryThumbnailQuality");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.secondaryThumbnailQuality);


                attr = xElement.Attribute("photoDetailsX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.photoDetailsX);

                attr = xElement.Attribute("photoDetailsY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.photoDetailsY);

                attr = xElement.Attribute("photoDetailsQuality");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.photoDetailsQuality);

                attr = xElement.Attribute("largeX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.largeX);

                attr = xElement.Attribute("largeY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.largeY);

                attr = xElement.Attribute("largeQuality");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.largeQuality);



                attr = xElement.Attribute("slideshowX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.slideshowX);

                attr = xElement.Attribute("slideshowY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.slideshowY);

                attr = xElement.Attribute("slideShowQuality");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.slideShowQuality);


                attr = xElement.Attribute("channelSlideshowX");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.channelSlideshowX);

                attr = xElement.Attribute("channelSlideshowY");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.channelSlideshowY);

                attr = xElement.Attribute("channelSlideShowQuality");
                if (attr != null) int.TryParse(attr.Value.ToString(), out this.channelSlideShowQuality);

                attr = xElement.Attribute("enableAutoCreate");
                if (attr != null) bool.TryParse(attr.Value, out this._enableAutoCreate);


                // XElement.Element returns null when there is no attachmentSettings child, and
                // that null is passed on to the converter. Whatever the converter returns,
                // including null, is assigned first and handled by the check below.
                var xFileSettings = xElement.Element("attachmentSettings");
                this.AttachmentSettings = Utils.Serializer.ConvertToObject<PhotoAttachmentSettings>(xFileSettings);

            }

            // Replaces a missing or unconvertible attachment section with a default instance. This
            // keeps AttachmentSettings non-null for the watermark-aware image getters.
            if (this.AttachmentSettings == null)
                this.AttachmentSettings = new PhotoAttachmentSettings();
        }

        public bool EnableAutoCreate
        {
            get
            {
                return _enableAutoCreate;
            }
        }

        #region Images

        public ImageSettings IconImageSettings
        {
            get
            {
                // Built once, then reused. If IconX is later changed from 75 to 100, this getter
                // still returns the 75-wide object created on first access.
                if (iconImageSetting == null)
                {
                    iconImageSetting = new ImageSettings(IconX, IconY, false);
                    // Only the icon and channel-slideshow settings turn cropping on here. The
                    // other sizes leave EnabledCrop as ImageSettings creates it.
                    iconImageSetting.EnabledCrop = true;
                    iconImageSetting.Quality = IconQuality;
                }
                return iconImageSetting;
            }
        }

        public int IconX
        {
            get
            {
                return iconX;
            }
            set
            {
                iconX = value;
            }
        }
        public int IconY
        {
            get
            {
                return iconY;
            }
            set
            {
                iconY = value;
            }
        }
        public int IconQuality
        {
            get
            {
                // With the defaults, iconQuality is -1, so this returns Quality (80). Setting
                // IconQuality to 90 returns 90, and setting it to 0 falls back to 80 again.
                if (iconQuality > 0) return iconQuality;
                else return Quality;
            }
            set
            {
                iconQuality = value;
            }
        }

        public ImageSettings ThumbnailImageSettings
        {
            get
            {
                if (thumbnailImageSettings == null)
                {
                    // No watermark flag is set for thumbnails, unlike the secondary thumbnail,
                    // details and large sizes.
                    thumbnailImageSettings = new ImageSettings(ThumbnailX, ThumbnailY, true);
                    thumbnailImageSettings.Quality = ThumbnailQuality;
                }
                return thumbnailImageSettings;
            }
        }
        public int ThumbnailX
        {
            get
            {
                return thumbnailX;
            }
            set
            {
                thumbnailX = value;
            }
        }
        public int ThumbnailY
        {
            get
            {
                return thumbnailY;
            }
            set
            {
                thumbnailY = value;
            }
        }
        public int ThumbnailQuality
        {
            get
            {
                if (thumbnailQuality > 0) return thumbnailQuality;
                else return Quality;
            }
            set
            {
                thumbnailQuality = value;
            }
        }


        public ImageSettings SecondaryThumbnailImageSettings
        {
            get
            {
                if (secondaryThumbnailImageSettings == null)
                {
                    secondaryThumbnailImageSettings = new ImageSettings(SecondaryThumbnailX, SecondaryThumbnailY, true);
                    secondaryThumbnailImageSettings.Quality = SecondaryThumbnailQuality;
                    // The watermark flag is copied from AttachmentSettings at first access only.
                    // Toggling AttachmentSettings.EnableWatermark afterwards does not reach this
                    // cached object.
                    secondaryThumbnailImageSettings.EnabledWatermark = AttachmentSettings.EnableWatermark;
                }

                return secondaryThumbnailImageSettings;
            }
        }

        public int SecondaryThumbnailX
        {
            get
            {
                return secondaryThumbnailX;
            }
            set
            {
                secondaryThumbnailX = value;
            }
        }
        public int SecondaryThumbnailY
        {
            get
            {
                return secondaryThumbnailY;
            }
            set
            {
                secondaryThumbnailY = value;
            }
        }
        public int SecondaryThumbnailQuality
        {
            get
            {
                if (secondaryThumbnailQuality > 0) return secondaryThumbnailQuality;
                else return Quality;
            }
            set
            {
                secondaryThumbnailQuality = value;
            }
        }

        public ImageSettings DetailsImageSettings
        {
            get
            {
                if (detailsImageSettings == null)
                {
                    detailsImageSettings = new ImageSettings(PhotoDetailsX, PhotoDetailsY, true);
                    detailsImageSettings.Quality = PhotoDetailsQuality;
                    // As with the secondary thumbnail, the watermark choice is fixed when this
                    // object is first built.
                    detailsImageSettings.EnabledWatermark = AttachmentSettings.EnableWatermark;
                }

                return detailsImageSettings;
            }
        }

        public int PhotoDetailsX
        {
            get
            {
                return photoDetailsX;
            }
            set
            {
                photoDetailsX = value;
            }
        }
        public int PhotoDetailsY
        {
            get
            {
                return photoDetailsY;
            }
            set
            {
                photoDetailsY = value;
            }
        }
        public int PhotoDetailsQuality
        {
            get
            {
                if (photoDetailsQuality > 0) return photoDetailsQuality;
                else return Quality;
            }
            set
            {
                photoDetailsQuality = value;
            }
        }

        public ImageSettings LargeImageSettings
        {
            get
            {
                if (largeImageSettings == null)
                {
                    largeImageSettings = new ImageSettings(LargeX, LargeY, true);
                    largeImageSettings.Quality = LargeQuality;
                    // The large size also takes the watermark flag once, at creation.
                    largeImageSettings.EnabledWatermark = AttachmentSettings.EnableWatermark;
                }

                return largeImageSettings;
            }
        }

        public int LargeX
        {
            get
            {
                return largeX;
            }
            set
            {
                largeX = value;
            }
        }
        public int LargeY
        {
            get
            {
                return largeY;
            }
            set
            {
                largeY = value;
            }
        }
        public int LargeQuality
        {
            get
            {
                if (largeQuality > 0) return largeQuality;
                else return Quality;
            }
            set
            {
                largeQuality = value;
            }
        }

        public ImageSettings SlideshowImageSettings
        {
            get
            {
                if (slideshowImageSettings == null)
                {
                    slideshowImageSettings = new ImageSettings(SlideshowX, SlideshowY, true);
                    // The slideshow size sets neither cropping nor watermark here, only the
                    // quality, resolved through the fallback in SlideShowQuality.
                    slideshowImageSettings.Quality = SlideShowQuality;
                }
                return slideshowImageSettings;
            }
        }

        public int SlideshowX
        {
            get
            {
                return slideshowX;
            }
            set
            {
                slideshowX = value;
            }
        }
        public int SlideshowY
        {
            get
            {
                return slideshowY;
            }
            set
            {
                slideshowY = value;
            }
        }
        public int SlideShowQuality
        {
            get
            {
                if (slideShowQuality > 0) return slideShowQuality;
                else return Quality;
            }
            set
            {
                slideShowQuality = value;
            }
        }

        public ImageSettings ChannelSlideshowImageSettings
        {
            get
            {
                if (channelSlideshowImageSettings == null)
                {
                    channelSlideshowImageSettings = new ImageSettings(ChannelSlideshowX, ChannelSlideshowY, true);
                    // Cropping is enabled for this size with defaults of 320 by 240, the only size
                    // whose default is not square.
                    channelSlideshowImageSettings.EnabledCrop = true;
                    channelSlideshowImageSettings.Quality = ChannelSlideShowQuality;
                }
                return channelSlideshowImageSettings;
            }
        }

        public int ChannelSlideshowX
        {
            get
            {
                return channelSlideshowX;
            }
            set
            {
                channelSlideshowX = value;
            }
        }
        public int ChannelSlideshowY
        {
            get
            {
                return channelSlideshowY;
            }
            set
            {
                channelSlideshowY = value;
            }
        }
        public int ChannelSlideShowQuality
        {
            get
            {
                // The same fallback rule as the other sizes: a positive configured value wins,
                // otherwise the shared Quality is used.
                if (channelSlideShowQuality > 0) return channelSlideShowQuality;
                else return Quality;
            }
            set
            {
                channelSlideShowQuality = value;
            }
        }
        #endregion
    }


    /// <summary>
    /// Adds a Photo() extension method to ApplicationIDs values.
    /// </summary>
    public static class ApplicationIDsExtensions
    {
        /// <summary>
        /// The result ignores the applicationIDs argument entirely and is the same constant for
        /// every instance.
        /// </summary>
        public static int Photo(this ApplicationIDs applicationIDs)
        {
            return 112;
        }
    }



}
