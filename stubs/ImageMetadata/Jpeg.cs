// A stand-in for MiroVel.ImageMetadata (image metadata reading), handing on to MetadataExtractor.
namespace MiroVel.ImageMetadata.Jpeg
{
    /// <summary>The tags of a JPEG frame (precision, height, width, components, ...).</summary>
    public class JpegDirectory : Directory
    {
        private static readonly MetadataExtractor.Directory names = new MetadataExtractor.Formats.Jpeg.JpegDirectory();

        internal override string GetTagName(int tagType)
        {
            return names.GetTagName(tagType);
        }
    }

    /// <summary>One colour component of a JPEG frame; its text is "id,samplingFactors,quantizationTable".</summary>
    public class JpegComponent
    {
        private readonly int componentId;
        private readonly int samplingFactors;
        private readonly int quantizationTableNumber;

        /// <param name="samplingFactors">horizontal factor in the high four bits, vertical in the low four.</param>
        public JpegComponent(int componentId, int samplingFactors, int quantizationTableNumber)
        {
            this.componentId = componentId;
            this.samplingFactors = samplingFactors;
            this.quantizationTableNumber = quantizationTableNumber;
        }

        public override string ToString()
        {
            return componentId + "," + samplingFactors + "," + quantizationTableNumber;
        }
    }
}
