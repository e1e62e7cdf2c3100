/*
 * Builds a JPEG carrying a small EXIF block, reads its metadata, stores it for a photo and reads
 * it back. String and rational tags are expected to keep their values. A tag whose value is an
 * empty array comes back null. Tag 3 of the JPEG directory reads 40, matching the first argument
 * given to Photos.Jpeg. Storing null clears the metadata, so the read returns no directories.
 */
using System;
using System.IO;
using System.Linq;
using MiroVel.ImageMetadata;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoMetadataTests
    {
        /// <summary>
        /// A JPEG with an EXIF block whose IFD0 holds Model (0x0110) "TestCam" and XResolution
        /// (0x011A) 72/1.
        /// </summary>
        private static byte[] JpegWithExif()
        {
            byte[] tiff = {
                0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00, 0x02, 0x00,
                0x10, 0x01, 0x02, 0x00, 0x08, 0x00, 0x00, 0x00, 0x26, 0x00, 0x00, 0x00,
                0x1A, 0x01, 0x05, 0x00, 0x01, 0x00, 0x00, 0x00, 0x2E, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00,
                (byte)'T', (byte)'e', (byte)'s', (byte)'t', (byte)'C', (byte)'a', (byte)'m', 0x00,
                0x48, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00 };
            byte[] jpeg = Photos.Jpeg(40, 30);
            // APP1 segment: marker FF E1, then a two-byte big-endian length that counts itself,
            // the six-byte Exif header and the TIFF block. The high byte is 0, which holds only
            // while the TIFF block stays under 248 bytes.
            byte[] app1 = new byte[] { 0xFF, 0xE1, 0x00, (byte)(2 + 6 + tiff.Length), (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 };
            // The segment goes right after the first two bytes, the JPEG start-of-image marker,
            // and ahead of the rest of the image.
            return jpeg.Take(2).Concat(app1).Concat(tiff).Concat(jpeg.Skip(2)).ToArray();
        }

        [Fact]
        public void TheExifOfAnUploadIsStoredAndReadBack()
        {
            Database.StoreUser(8035, "exif8035");
            PhotoThread photo = Photos.Store(8035, "camera");

            Metadata uploaded = ImageMetadataReader.ReadMetadata(new MemoryStream(JpegWithExif()));
            // A tag with no values (YCbCrSubSampling, an empty array) is stored empty.
            uploaded.GetDirectory(typeof(MiroVel.ImageMetadata.Exif.ExifDirectory)).SetObject(0x0212, new int[0]);
            PhotoDataProvider.Instance().UpdatePhotoMetadata(photo.ThreadID, uploaded);
            Metadata stored = PhotoDataProvider.Instance().GetPhotoMetadata(photo.ThreadID);

            MiroVel.ImageMetadata.Directory exif = stored.GetDirectory(typeof(MiroVel.ImageMetadata.Exif.ExifDirectory));
            Assert.Equal("TestCam", exif.GetObject(0x0110));
            Assert.Equal("72/1", exif.GetObject(0x011A).ToString());
            Assert.Null(exif.GetObject(0x0212));
            Assert.Equal(40, Convert.ToInt32(stored.GetDirectory(typeof(MiroVel.ImageMetadata.Jpeg.JpegDirectory)).GetObject(3)));

            // Passing null clears the stored metadata. The read still returns an object, but with
            // no directories.
            PhotoDataProvider.Instance().UpdatePhotoMetadata(photo.ThreadID, null);
            Assert.Equal(0, PhotoDataProvider.Instance().GetPhotoMetadata(photo.ThreadID).GetDirectoryCount());
        }
    }
}
