namespace SpaceBuilder.Common
{
    /// <summary>
    /// What an IUrlParser finds out about the resource at a URL.
    /// </summary>
    public class UrlInfo
    {
        public string URL { get; set; }

        /// <summary>
        /// A short digest of URL that tells one resource from another.
        /// </summary>
        public string UrlSalt { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// The short code under which the site keeps the URL, such as "a3Bx9Z".
        /// </summary>
        public string Alias { get; set; }

        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// The URL of the player of a video or music resource; empty for other kinds.
        /// </summary>
        public string PlayUrl { get; set; }

        public MediaTypes MediaType { get; set; }
    }
}
