namespace SpaceBuilder.Common
{
    /// <summary>
    /// What the site stamps on uploaded images: nothing, a text or an image.
    /// </summary>
    public enum WatermarkTypes
    {
        无 = 0,
        文字 = 1,
        图片 = 2
    }
}
