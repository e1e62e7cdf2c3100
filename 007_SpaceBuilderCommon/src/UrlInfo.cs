namespace SpaceBuilder.Common
{
    /// <summary>
    /// What an IUrlParser finds out about the resource at a URL.
    /// </summary>
    public class UrlInfo
    {
    }
}
