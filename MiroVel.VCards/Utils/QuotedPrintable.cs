using System;
using System.Text;
namespace MiroVel.VCards.Utils
{
	/// <summary>
	/// This class implements Quoted-Printable encoding and decoding as
	/// defined by RFC 2045.
	/// </summary>
	public class QuotedPrintable
	{
		/// <summary>
		/// Cannot instantiate
		/// </summary>
		private QuotedPrintable()
		{
		}
		
		/// <summary>
		/// Encode a String in quoted-printable format.
		/// </summary>
		/// <param name="data">The string to encode
		/// </param>
		public static string Encode(string data)
		{
			// Convert the input string into an array of bytes.
			// This is required to break the string into lines.
			sbyte[] bdata;
			try
			{
				bdata = SupportClass.ToSByteArray(Encoding.GetEncoding("ISOLatin1").GetBytes(data));
			}
			catch (System.Exception)
			{
				// Ignore this exception
				bdata = SupportClass.ToSByteArray(SupportClass.ToByteArray(data));
			}
			
			int len = bdata.Length;
			
			StringBuilder buffer = new StringBuilder(2 * len);
			
			// Since Strings are immutable, build the output in a buffer.
			// We don't know the ultimate size of the encoded string, but
			// it should be less than twice the input size.
			StringBuilder line = new StringBuilder(240);
			StringBuilder white = new StringBuilder(80);
			
			for (int i = 0; i < len; i++)
			{
				// Bytes are read through char with sign extension, so a byte of 0x80 or above
				// becomes a char above 0xFF here; it fails the printable test and AppendHex masks
				// it back to 0x00..0xFF.
				char c = (char) bdata[i];
				
				// Only a CR immediately followed by LF counts as a hard break; a lone CR or LF
				// falls through and is hex-encoded as =0D or =0A.
				if (c == '\r' && i != len - 1 && bdata[i + 1] == '\n')
				{
					// Handle hard line break
					EncodeEndOfLine(buffer, line, white);
					i++; // skip the '\n'
					continue;
				}
				else if (c == ' ' || c == '\t')
				{
					// Collect whitespace but don't append it immediately
					white.Append(c);
					continue;
				}
				
				// If there is buffered whitespace, move it on.
				if (white.Length != 0)
				{
					// Whitespace followed by a visible character is not at line end, so it stays
					// literal.
					line.Append(white);
					white.Length = 0;
				}
				
				// 61 is '=', which must always be escaped because it introduces hex sequences.
				if (c >= 33 && c <= 126 && c != 61)
				{
					// Printable character
					line.Append(c);
				}
				else
				{
					AppendHex(line, c);
				}
			}
			
			if (line.Length != 0 || white.Length != 0)
			{
				EncodeEndOfLine(buffer, line, white);
			}
			
			return buffer.ToString();
		}
		
		/// <summary>
		/// Force eol and move whitespace onto line.
		/// We are allowed to insert a soft break anywhere.
		/// Do not want to end a line in whitespace.
		/// </summary>
		private static void  EncodeEndOfLine(StringBuilder buffer, StringBuilder line, StringBuilder white)
		{
			// Encode (quote) everything in whitespace
			for (int i = 0; i < white.Length; i++)
				AppendHex(line, white[i]);
			
			int segment;
			string tmp = line.ToString();
			int lineLen = tmp.Length;
			// An empty line (two hard breaks in a row) still gets its break.
			if (lineLen == 0)
				buffer.Append("\r\n");
			for (int start = 0; start < lineLen; start = segment)
			{
				// Max of 76 per line
				segment = start + 75;
				
				// Last partial line
				if (segment == lineLen - 1 || segment > lineLen)
				{
					segment = lineLen;
				}
				
				// Chunk it
				if (segment > 2)
				{
					// Back the cut off so an "=XX" escape is never split across a soft break; with
					// 75 characters, a '=' at index 74 moves the cut to 74.
					if (tmp[segment - 1] == '=')
						segment--;
					if (tmp[segment - 2] == '=')
						segment -= 2;
				}
				buffer.Append(tmp.Substring(start, (segment) - (start)));
				// Every chunk but the last ends in '=' to mark a soft break, so each line holds at
				// most 76 characters.
				if (segment != lineLen)
					buffer.Append('=');
				buffer.Append("\r\n");
			}
			// Both builders are cleared so the caller can reuse them for the next line.
			line.Length = 0;
			white.Length = 0;
		}

        private static void AppendHex(StringBuilder line, int c)
        {
            // Keeps only the low byte, so the result is always exactly two hex digits, e.g. 0xFFE9
            // gives "=E9".
            c &= 0xff;
            line.Append('=');
            line.Append("0123456789ABCDEF"[c >> 4]);
            line.Append("0123456789ABCDEF"[c & 0xf]);
        }

        /// <summary>
        /// Decode a quoted-printable string.
        /// </summary>
        /// <param name="s">The string to decode
        /// </param>
        public static string Decode(string s)
        {
            StringBuilder buffer = new StringBuilder(s.Length);
            StringBuilder white = new StringBuilder(80);
            int length = s.Length;

            for (int i = 0; i < length; i++)
            {
                char c = s[i];

                // A '=' within the last two characters is copied through literally, because the
                // index bound fails.
                if (c == '=' && i + 2 < length)
                {
                    // Whitespace in front of an escape or a soft break is not at a line's end.
                    buffer.Append(white);
                    white.Length = 0;

                    // Hex encoding or soft line break
                    char y = s[++i];
                    char z = s[++i];
                    if (y == '\r' && z == '\n')
                        continue;  // Soft line break only

                    // Only uppercase hex digits are accepted; "=e9" is passed through unchanged.
                    int h = "0123456789ABCDEF".IndexOf(y);
                    int l = "0123456789ABCDEF".IndexOf(z);
                    if (h == -1 || l == -1)
                    {
                        // Invalid sequences are allowed to go straight through.
                        buffer.Append('=');
                        buffer.Append(y);
                        buffer.Append(z);
                    }
                    else
                        buffer.Append((char)((h << 4) + l));
                }
                else if (c == ' ' || c == '\t')
                {
                    // Move whitespace in case we are at the end of a line
                    white.Append(c);
                }
                else
                {
                    // If there is whitespace here, we were not at the end of
                    // a line, so move it on.
                    if (white.Length != 0)
                        buffer.Append(white);

                    // Whitespace still buffered when the input ends is dropped, treating it as
                    // trailing padding.
                    buffer.Append(c);
                    white.Length = 0;
                }
            }
            // Each escape gave one byte: the bytes are read back as UTF-8, as Encode wrote them.
            return new string(SupportClass.ToCharArray(Encoding.GetEncoding("iso-8859-1").GetBytes(buffer.ToString())));
        }
    }
}
