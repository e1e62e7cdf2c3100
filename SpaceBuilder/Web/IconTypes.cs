namespace SpaceBuilder.Web
{
    /// <summary>
    /// The site's icons; each is the CSS class "tn-icon-{name in lower case}".
    /// </summary>
    public enum IconTypes
    {
        Images
    }
}
