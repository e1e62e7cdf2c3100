using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Resizing and encoding of images on System.Drawing.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Scales the image in the stream as the settings say, never enlarging it, and returns it
        /// encoded in a new stream at position 0: as JPEG, PNG or GIF when it was one, else as
        /// JPEG. fileExtension is the extension of that format, such as ".jpg". The settings'
        /// Width and Height become the new image's size.
        /// </summary>
        public static Stream HandleImage(Stream stream, ImageSettings settings, out string fileExtension)
        {
            if (stream.CanSeek)
                stream.Position = 0;

            using (Image source = Image.FromStream(stream))
            {
                ImageFormat format = GetOutputFormat(source.RawFormat);
                fileExtension = GetFileExtension(format);

                int width = source.Width;
                int height = source.Height;
                Rectangle sourceArea = new Rectangle(0, 0, source.Width, source.Height);

                if (!settings.KeepAspectRatio)
                {
                    width = Math.Min(settings.Width, source.Width);
                    height = Math.Min(settings.Height, source.Height);
                }
                else if (settings.EnabledCrop)
                {
                    // Scale to cover the box, then cut the middle of what overflows it.
                    double scale = Math.Min(1.0, Math.Max((double)settings.Width / source.Width, (double)settings.Height / source.Height));
                    width = Math.Min(settings.Width, Math.Max(1, (int)Math.Round(source.Width * scale)));
                    height = Math.Min(settings.Height, Math.Max(1, (int)Math.Round(source.Height * scale)));
                    int areaWidth = (int)Math.Round(width / scale);
                    int areaHeight = (int)Math.Round(height / scale);
                    sourceArea = new Rectangle((source.Width - areaWidth) / 2, (source.Height - areaHeight) / 2, areaWidth, areaHeight);
                }
                else
                {
                    double scale = Math.Min(1.0, Math.Min((double)settings.Width / source.Width, (double)settings.Height / source.Height));
                    width = Math.Max(1, (int)Math.Round(source.Width * scale));
                    height = Math.Max(1, (int)Math.Round(source.Height * scale));
                }

                using (Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics graphics = Graphics.FromImage(result))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        if (format.Equals(ImageFormat.Jpeg))
                            graphics.Clear(Color.White);
                        graphics.DrawImage(source, new Rectangle(0, 0, width, height), sourceArea, GraphicsUnit.Pixel);
                    }

                    settings.Width = width;
                    settings.Height = height;
                    return Save(result, format, settings.Quality);
                }
            }
        }

        /// <summary>
        /// The image encoded in the format, in a new stream at position 0; a JPEG at the quality
        /// (1 to 100) when quality is above 0, else at the encoder's default.
        /// </summary>
        internal static MemoryStream Save(Image image, ImageFormat format, int quality)
        {
            MemoryStream output = new MemoryStream();
            if (format.Equals(ImageFormat.Jpeg) && quality > 0)
            {
                using (EncoderParameters parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Min(100, quality));
                    image.Save(output, GetEncoder(ImageFormat.Jpeg), parameters);
                }
            }
            else
            {
                image.Save(output, format);
            }
            output.Position = 0;
            return output;
        }

        /// <summary>
        /// The format an image of this format is saved in: the same for JPEG, PNG and GIF, JPEG
        /// for any other.
        /// </summary>
        internal static ImageFormat GetOutputFormat(ImageFormat rawFormat)
        {
            if (rawFormat.Equals(ImageFormat.Png))
                return ImageFormat.Png;
            if (rawFormat.Equals(ImageFormat.Gif))
                return ImageFormat.Gif;
            return ImageFormat.Jpeg;
        }

        internal static string GetMimeType(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec.MimeType;
            }
            return "application/octet-stream";
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }

        private static string GetFileExtension(ImageFormat format)
        {
            if (format.Equals(ImageFormat.Png))
                return ".png";
            if (format.Equals(ImageFormat.Gif))
                return ".gif";
            return ".jpg";
        }
    }
}
