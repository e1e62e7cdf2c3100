namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// Where a post was written: on the site's pages or on its mobile (WAP) pages.
    /// </summary>
    public enum PostModes
    {
        Message = 0,
        WAP = 1
    }
}
