// A stand-in for MiroVel.ImageMetadata (image metadata reading), handing on to MetadataExtractor.
namespace MiroVel.ImageMetadata.Exif
{
    /// <summary>The EXIF tags of the main image (IFD0 and the EXIF sub-IFD), by their EXIF numbers (272 Model, 33434 ExposureTime, ...).</summary>
    public class ExifDirectory : Directory
    {
        private static readonly MetadataExtractor.Directory names = new MetadataExtractor.Formats.Exif.ExifSubIfdDirectory();

        internal override string GetTagName(int tagType)
        {
            return names.GetTagName(tagType);
        }
    }
}
