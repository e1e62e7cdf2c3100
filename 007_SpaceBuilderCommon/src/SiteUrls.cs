namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's URLs; each part adds the URLs of its pages as extension methods.
    /// </summary>
    public class SiteUrls
    {
        private static readonly SiteUrls instance = new SiteUrls();

        private SiteUrls()
        {
        }

        public static SiteUrls Instance()
        {
            return instance;
        }
    }
}
