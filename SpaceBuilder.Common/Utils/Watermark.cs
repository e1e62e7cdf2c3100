using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using SpaceBuilder.Common;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Stamps a text or an image on a picture. position is 1 to 9, rows from the top left (9 is
    /// the bottom right); alpha is the stamp's opacity from 0 to 1; quality the JPEG quality from 1
    /// to 100 (0 or less: the encoder's default). The result is a new stream at position 0, in the
    /// picture's format (JPEG for formats other than PNG and GIF); it stays null when there is
    /// nothing to stamp. The source stream is left where it was.
    /// </summary>
    public static class Watermark
    {
        private const int Margin = 10;

        public static void AddWatermarkText(Stream source, string text, int position, float alpha, int quality, ref Stream result)
        {
            if (string.IsNullOrEmpty(text))
                return;

            Stamp(source, quality, ref result, (graphics, width, height) =>
            {
                // The text is about a twentieth of the picture's width high, at least 12 pixels.
                float fontSize = Math.Max(12f, width / 20f);
                using (Font font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    SizeF size = graphics.MeasureString(text, font);
                    PointF at = GetLocation(position, width, height, size.Width, size.Height);
                    int alphaValue = ToAlpha(alpha);
                    using (Brush shadow = new SolidBrush(Color.FromArgb(alphaValue, Color.Black)))
                    using (Brush brush = new SolidBrush(Color.FromArgb(alphaValue, Color.White)))
                    {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        graphics.DrawString(text, font, shadow, at.X + 1, at.Y + 1);
                        graphics.DrawString(text, font, brush, at.X, at.Y);
                    }
                }
            });
        }

        public static void AddWatermarkImage(Stream source, string watermarkImagePath, int position, float alpha, int quality, ref Stream result)
        {
            if (string.IsNullOrEmpty(watermarkImagePath) || !File.Exists(watermarkImagePath))
                return;

            using (Image mark = Image.FromFile(watermarkImagePath))
            {
                Stamp(source, quality, ref result, (graphics, width, height) =>
                {
                    PointF at = GetLocation(position, width, height, mark.Width, mark.Height);
                    ColorMatrix matrix = new ColorMatrix();
                    matrix.Matrix33 = Math.Max(0f, Math.Min(1f, alpha));
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                        graphics.DrawImage(mark, new Rectangle((int)at.X, (int)at.Y, mark.Width, mark.Height),
                            0, 0, mark.Width, mark.Height, GraphicsUnit.Pixel, attributes);
                    }
                });
            }
        }

        /// <summary>
        /// Draws the picture on a new bitmap, lets draw add the stamp, and encodes the bitmap.
        /// </summary>
        private static void Stamp(Stream source, int quality, ref Stream result, Action<Graphics, int, int> draw)
        {
            long position = source.CanSeek ? source.Position : 0;
            if (source.CanSeek)
                source.Position = 0;

            try
            {
                using (Image picture = Image.FromStream(source))
                using (Bitmap bitmap = new Bitmap(picture.Width, picture.Height, PixelFormat.Format32bppArgb))
                {
                    ImageFormat format = ImageUtils.GetOutputFormat(picture.RawFormat);
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(picture, 0, 0, picture.Width, picture.Height);
                        draw(graphics, picture.Width, picture.Height);
                    }
                    result = ImageUtils.Save(bitmap, format, quality);
                }
            }
            finally
            {
                if (source.CanSeek)
                    source.Position = position;
            }
        }

        /// <summary>
        /// Top left corner of a stamp of the given size at position 1 to 9, Margin pixels from the
        /// picture's edges; any other position counts as 9.
        /// </summary>
        private static PointF GetLocation(int position, int width, int height, float stampWidth, float stampHeight)
        {
            if (position < 1 || position > 9)
                position = 9;
            int column = (position - 1) % 3;
            int row = (position - 1) / 3;

            float x = column == 0 ? Margin : column == 1 ? (width - stampWidth) / 2 : width - stampWidth - Margin;
            float y = row == 0 ? Margin : row == 1 ? (height - stampHeight) / 2 : height - stampHeight - Margin;
            return new PointF(Math.Max(0, x), Math.Max(0, y));
        }

        private static int ToAlpha(float alpha)
        {
            return (int)Math.Round(255 * Math.Max(0f, Math.Min(1f, alpha)));
        }
    }
}
