namespace SpaceBuilder.Common
{
    /// <summary>
    /// How ImageUtils.HandleImage sizes an image. After HandleImage, Width and Height are the
    /// size of the image it made.
    /// </summary>
    public class ImageSettings
    {
        /// <summary>
        /// keepAspectRatio: the image is scaled within width x height (or, with EnabledCrop, to
        /// cover it and cut to it) without changing its proportions; otherwise it is stretched to
        /// width x height.
        /// </summary>
        public ImageSettings(int width, int height, bool keepAspectRatio)
        {
            Width = width;
            Height = height;
            KeepAspectRatio = keepAspectRatio;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public bool KeepAspectRatio { get; set; }

        /// <summary>
        /// Cut the scaled image to Width x Height around its centre.
        /// </summary>
        public bool EnabledCrop { get; set; }

        /// <summary>
        /// The JPEG quality (1 to 100) the image is encoded with; 0 or less leaves the encoder's
        /// default.
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// Whether the image is made from the watermarked copy of a picture rather than from its
        /// original.
        /// </summary>
        public bool EnabledWatermark { get; set; }
    }
}
