namespace SpaceBuilder.Common
{
    /// <summary>
    /// What an IUrlParser finds out about the resource at a URL.
    /// </summary>
    public class UrlInfo
    {
        /// <summary>
        /// The resource's address, with its scheme.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// The short code under which the site keeps the URL, such as "a3Bx9Z".
        /// </summary>
        public string Alias { get; set; }

        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// The address of the player of a video or music resource.
        /// </summary>
        public string PlayUrl { get; set; }

        public MediaTypes MediaType { get; set; }
    }
}
