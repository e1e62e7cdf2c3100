namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The sizes in which a post's photo is shown.
    /// </summary>
    public enum MicroBlogPhotoTypes
    {
        Image,
        Thumbnail
    }
}
