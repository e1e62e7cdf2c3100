using System;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's settings, from the &lt;siteSettings&gt; element of the site's configuration.
    /// A missing attribute keeps its default.
    /// </summary>
    public class SiteSettings
    {
        public SiteSettings(XElement element)
        {
            SiteName = SPBConfig.GetString(element, "siteName", "Community");
            DefaultLanguage = SPBConfig.GetString(element, "defaultLanguage", "zh-CN");
            EnableMultilingual = bool.Parse(SPBConfig.GetString(element, "enableMultilingual", "false"));
            AdvertisingPositionImageMaxWidth = int.Parse(SPBConfig.GetString(element, "advertisingPositionImageMaxWidth", "960"));
            AdvertisingPositionImageMaxHeight = int.Parse(SPBConfig.GetString(element, "advertisingPositionImageMaxHeight", "600"));

            WatermarkType = (WatermarkTypes)Enum.Parse(typeof(WatermarkTypes), SPBConfig.GetString(element, "watermarkType", "无"));
            WatermarkText = SPBConfig.GetString(element, "watermarkText", string.Empty);
            string watermarkImagePath = SPBConfig.GetString(element, "watermarkImagePath", string.Empty);
            WatermarkImagePhysicalPath = watermarkImagePath.Length == 0 ? string.Empty : SPBConfig.MapPath(watermarkImagePath);
            WatermarkMinWidth = int.Parse(SPBConfig.GetString(element, "watermarkMinWidth", "300"));
            WatermarkMinHeight = int.Parse(SPBConfig.GetString(element, "watermarkMinHeight", "300"));
            WatermarkPosition = int.Parse(SPBConfig.GetString(element, "watermarkPosition", "9"));
            WatermarkAlpha = float.Parse(SPBConfig.GetString(element, "watermarkAlpha", "0.6"), System.Globalization.CultureInfo.InvariantCulture);
            JpegQuality = int.Parse(SPBConfig.GetString(element, "jpegQuality", "90"));
            EnableCensorship = bool.Parse(SPBConfig.GetString(element, "enableCensorship", "true"));

            OpenNewWindowInUserActivity = bool.Parse(SPBConfig.GetString(element, "openNewWindowInUserActivity", "false"));
            PostInterval = int.Parse(SPBConfig.GetString(element, "postInterval", "0"));
            EnableTrackPostsByIP = bool.Parse(SPBConfig.GetString(element, "enableTrackPostsByIP", "true"));
            EnablePoints = bool.Parse(SPBConfig.GetString(element, "enablePoints", "true"));

            string publicDisplay = SPBConfig.GetString(element, "auditingStatusesForPublicDisplay", "WaitingOrApproved");
            if (publicDisplay.Length > 0)
                AuditingStatusesForPublicDisplay = (AuditingStatusesForDisplay)Enum.Parse(typeof(AuditingStatusesForDisplay), publicDisplay);
        }

        public string SiteName { get; private set; }

        /// <summary>
        /// The language code of the site's texts when no other is asked for, such as "zh-CN".
        /// </summary>
        public string DefaultLanguage { get; private set; }

        /// <summary>
        /// Whether names are shown in the reader's language rather than the default one.
        /// </summary>
        public bool EnableMultilingual { get; private set; }

        public int AdvertisingPositionImageMaxWidth { get; private set; }

        public int AdvertisingPositionImageMaxHeight { get; private set; }

        public WatermarkTypes WatermarkType { get; private set; }

        public string WatermarkText { get; private set; }

        /// <summary>
        /// The physical path of the watermark image, from the site-relative watermarkImagePath.
        /// </summary>
        public string WatermarkImagePhysicalPath { get; private set; }

        /// <summary>
        /// Images this wide or narrower get no watermark.
        /// </summary>
        public int WatermarkMinWidth { get; private set; }

        /// <summary>
        /// Images this high or lower get no watermark.
        /// </summary>
        public int WatermarkMinHeight { get; private set; }

        /// <summary>
        /// Where the watermark goes: 1 to 9, rows from the top left, so 9 is the bottom right.
        /// </summary>
        public int WatermarkPosition { get; private set; }

        /// <summary>
        /// The watermark's opacity, from 0 to 1.
        /// </summary>
        public float WatermarkAlpha { get; private set; }

        /// <summary>
        /// The JPEG quality of watermarked images, from 0 to 100.
        /// </summary>
        public int JpegQuality { get; private set; }

        /// <summary>
        /// Whether the links of member activities open in a new window.
        /// </summary>
        public bool OpenNewWindowInUserActivity { get; private set; }

        /// <summary>
        /// The seconds that must pass between two posts from one client; 0 for no limit.
        /// </summary>
        public int PostInterval { get; private set; }

        /// <summary>
        /// Whether a post keeps the address of the client that posted it.
        /// </summary>
        public bool EnableTrackPostsByIP { get; private set; }

        /// <summary>
        /// Whether members earn and lose points for what they do.
        /// </summary>
        public bool EnablePoints { get; private set; }

        /// <summary>
        /// Whether what users post passes through Censors.CensorPost.
        /// </summary>
        public bool EnableCensorship { get; private set; }

        /// <summary>
        /// Which auditing statuses the public sees; null shows all.
        /// </summary>
        public AuditingStatusesForDisplay? AuditingStatusesForPublicDisplay { get; private set; }
    }
}
