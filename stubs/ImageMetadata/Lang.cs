// A stand-in for MiroVel.ImageMetadata (image metadata reading), handing on to MetadataExtractor.
using System.Globalization;

namespace MiroVel.ImageMetadata.Lang
{
    /// <summary>A fraction, as EXIF stores exposure times, apertures and focal lengths; its text is "numerator/denominator".</summary>
    public class Rational
    {
        private readonly long numerator;
        private readonly long denominator;

        public Rational(long numerator, long denominator)
        {
            this.numerator = numerator;
            this.denominator = denominator;
        }

        /// <summary>Reads the text that ToString writes ("1/200"); a whole number ("5") is read as n/1.</summary>
        public Rational(string value)
        {
            string[] parts = value.Trim().Split('/');
            numerator = long.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
            denominator = parts.Length == 2 ? long.Parse(parts[1].Trim(), CultureInfo.InvariantCulture) : 1;
        }

        public override string ToString()
        {
            return numerator.ToString(CultureInfo.InvariantCulture) + "/" + denominator.ToString(CultureInfo.InvariantCulture);
        }
    }
}
