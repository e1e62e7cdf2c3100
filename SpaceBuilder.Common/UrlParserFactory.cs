namespace SpaceBuilder.Common
{
    /// <summary>
    /// The URL parsers of the kinds of media the site tells apart.
    /// </summary>
    public class UrlParserFactory
    {
        private static readonly UrlParserFactory instance = new UrlParserFactory();

        private UrlParserFactory()
        {
        }

        public static UrlParserFactory Instance()
        {
            return instance;
        }

        /// <summary>
        /// The name of a media type (a MediaTypes value) in the language: the resource
        /// "MediaType_{member}", else the member's name.
        /// </summary>
        public string GetMultilingualMediaTypeName(int mediaType, string languageCode)
        {
            string memberName = ((MediaTypes)mediaType).ToString();
            string resourceName = "MediaType_" + memberName;
            string name = ResourceManager.GetString(resourceName, languageCode);
            return name == resourceName ? memberName : name;
        }
    }
}
