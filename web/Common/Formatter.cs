namespace SpaceBuilder.Common
{
    /// <summary>
    /// Text as it is stored from what members type.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// One line of plain text: without tags and line breaks, trimmed.
        /// </summary>
        public static string FormatSingleLinePlainTextForStorage(string text)
        {
            if (text == null)
                return null;
            return HtmlUtils.StripAllTags(text).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
        }
    }
}
