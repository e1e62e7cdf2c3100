/*
 * Pins down the quoted-printable encoder and decoder used for vCards. It covers escaping of '='
 * and trailing spaces, soft breaks for long lines, kept empty lines, UTF-8 escapes, and lenient
 * decoding.
 */
using MiroVel.VCards.Utils;
using Xunit;

namespace SpaceBuilder.Tests.VCards
{
    public class QuotedPrintableTests
    {
        [Fact]
        public void EncodeEscapesEqualsSignAndTrailingWhitespace()
        {
            // The '=' becomes =3D and the final space =20, and the output ends in CRLF although
            // the input had none.
            Assert.Equal("a =3D b=20\r\n", QuotedPrintable.Encode("a = b "));
        }

        [Fact]
        public void EncodeBreaksLongLinesWithSoftBreaks()
        {
            string encoded = QuotedPrintable.Encode(new string('x', 100));
            // 100 characters split into 75, a soft break "=" plus CRLF, and the remaining 25.
            // Decoding drops the soft break but keeps the closing CRLF.
            Assert.Equal(new string('x', 75) + "=\r\n" + new string('x', 25) + "\r\n", encoded);
            Assert.Equal(new string('x', 100) + "\r\n", QuotedPrintable.Decode(encoded));
        }

        [Fact]
        public void EncodeKeepsEmptyLines()
        {
            Assert.Equal("a\r\n\r\nb\r\n", QuotedPrintable.Encode("a\r\n\r\nb"));
        }

        [Fact]
        public void EncodeAndDecodeKeepEveryCharacterAsUtf8()
        {
            // Each of the two characters is three UTF-8 bytes, so six escapes are produced and
            // decoded back.
            Assert.Equal("=E5=BC=A0=E4=B8=89\r\n", QuotedPrintable.Encode("张三"));
            Assert.Equal("张三\r\n", QuotedPrintable.Decode("=E5=BC=A0=E4=B8=89\r\n"));
        }

        [Fact]
        public void DecodeKeepsWhitespaceInFrontOfAnEscape()
        {
            // Without a line break after it, the decoded text has no trailing CRLF, and the space
            // before =3D survives.
            Assert.Equal("a = b", QuotedPrintable.Decode("a =3D b"));
        }

        [Fact]
        public void DecodeJoinsSoftBreaksAndPassesInvalidEscapes()
        {
            // The soft break joins a and b, and "=zz", which is not hex, passes through as
            // written.
            Assert.Equal("ab =zz", QuotedPrintable.Decode("a=\r\nb =zz"));
        }
    }
}
