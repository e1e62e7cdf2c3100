using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Size and type of an image in a stream. Check reads them and leaves the stream where it was.
    /// </summary>
    public class ImageInfo
    {
        private readonly Stream stream;

        public ImageInfo(Stream stream)
        {
            this.stream = stream;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Such as "image/jpeg".
        /// </summary>
        public string MimeType { get; private set; }

        /// <summary>
        /// Reads the image's size and type; throws when the stream holds no image that can be read.
        /// </summary>
        public void Check()
        {
            long position = stream.CanSeek ? stream.Position : 0;
            try
            {
                using (Image image = Image.FromStream(stream, false, false))
                {
                    Width = image.Width;
                    Height = image.Height;
                    MimeType = ImageUtils.GetMimeType(image.RawFormat);
                }
            }
            finally
            {
                if (stream.CanSeek)
                    stream.Position = position;
            }
        }
    }
}
