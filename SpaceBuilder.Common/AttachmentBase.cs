using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// What any uploaded file has: its MIME type and, for images, its size in pixels.
    /// </summary>
    [Serializable]
    public class AttachmentBase : SPBEntity
    {
        /// <summary>
        /// The MIME type, e.g. "image/jpeg".
        /// </summary>
        public string ContentType { get; set; } = string.Empty;

        /// <summary>
        /// True for an "image/..." content type.
        /// </summary>
        public bool IsImage
        {
            get { return ContentType != null && ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase); }
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
