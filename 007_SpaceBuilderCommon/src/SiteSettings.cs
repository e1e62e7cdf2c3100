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
            SiteName = GetString(element, "siteName", "Community");
            DefaultLanguage = GetString(element, "defaultLanguage", "zh-CN");
            EnableMultilingual = bool.Parse(GetString(element, "enableMultilingual", "false"));
            AdvertisingPositionImageMaxWidth = int.Parse(GetString(element, "advertisingPositionImageMaxWidth", "960"));
            AdvertisingPositionImageMaxHeight = int.Parse(GetString(element, "advertisingPositionImageMaxHeight", "600"));

            WatermarkType = (WatermarkTypes)Enum.Parse(typeof(WatermarkTypes), GetString(element, "watermarkType", "无"));
            WatermarkText = GetString(element, "watermarkText", string.Empty);
            string watermarkImagePath = GetString(element, "watermarkImagePath", string.Empty);
            WatermarkImagePhysicalPath = watermarkImagePath.Length == 0 ? string.Empty : SPBConfig.MapPath(watermarkImagePath);
            WatermarkMinWidth = int.Parse(GetString(element, "watermarkMinWidth", "300"));
            WatermarkMinHeight = int.Parse(GetString(element, "watermarkMinHeight", "300"));
            WatermarkPosition = int.Parse(GetString(element, "watermarkPosition", "9"));
            WatermarkAlpha = float.Parse(GetString(element, "watermarkAlpha", "0.6"), System.Globalization.CultureInfo.InvariantCulture);
            JpegQuality = int.Parse(GetString(element, "jpegQuality", "90"));
            EnableCensorship = bool.Parse(GetString(element, "enableCensorship", "true"));

            OpenNewWindowInUserActivity = bool.Parse(GetString(element, "openNewWindowInUserActivity", "false"));
            PostInterval = int.Parse(GetString(element, "postInterval", "0"));
            EnableTrackPostsByIP = bool.Parse(GetString(element, "enableTrackPostsByIP", "true"));
            EnablePoints = bool.Parse(GetString(element, "enablePoints", "true"));

            string publicDisplay = GetString(element, "auditingStatusesForPublicDisplay", "WaitingOrApproved");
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
        /// Whether what users post passes through Censors.CensorPost.
        /// </summary>
        public bool EnableCensorship { get; private set; }

        /// <summary>
        /// Which auditing statuses the public sees; null shows all.
        /// </summary>
        public AuditingStatusesForDisplay? AuditingStatusesForPublicDisplay { get; private set; }

        private static string GetString(XElement element, string attributeName, string defaultValue)
        {
            if (element == null || element.Attribute(attributeName) == null)
                return defaultValue;
            return element.Attribute(attributeName).Value;
        }
    }
}
