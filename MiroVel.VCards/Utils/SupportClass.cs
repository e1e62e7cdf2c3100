using System;
using System.Collections;
using System.Text;

namespace MiroVel.VCards.Utils
{
	/// <summary>
	/// Helpers that the converted vCard code is written against: byte and char array conversions,
	/// a string tokenizer and collection copying.
	/// </summary>
	public class SupportClass
	{
		/// <summary>
		/// Reinterprets each byte as a signed byte.
		/// </summary>
		public static sbyte[] ToSByteArray(byte[] byteArray)
		{
			sbyte[] result = new sbyte[byteArray.Length];
			Buffer.BlockCopy(byteArray, 0, result, 0, byteArray.Length);
			return result;
		}

		/// <summary>
		/// Encodes the string as UTF-8, keeping every character.
		/// </summary>
		public static byte[] ToByteArray(string sourceString)
		{
			return Encoding.UTF8.GetBytes(sourceString);
		}

		/// <summary>
		/// Reinterprets each signed byte as a byte.
		/// </summary>
		public static byte[] ToByteArray(sbyte[] sbyteArray)
		{
			byte[] result = new byte[sbyteArray.Length];
			Buffer.BlockCopy(sbyteArray, 0, result, 0, sbyteArray.Length);
			return result;
		}

		/// <summary>
		/// Decodes UTF-8 bytes into their characters.
		/// </summary>
		public static char[] ToCharArray(byte[] byteArray)
		{
			return Encoding.UTF8.GetChars(byteArray);
		}

		/// <summary>
		/// Splits a string into tokens at any of the delimiter characters; with returnDelims each
		/// delimiter is returned as a token of its own.
		/// </summary>
		public class Tokenizer
		{
			private readonly ArrayList tokens = new ArrayList();
			private int position;

			public Tokenizer(string source, string delimiters) : this(source, delimiters, false)
			{
			}

			public Tokenizer(string source, string delimiters, bool returnDelims)
			{
				int start = 0;
				for (int i = 0; i < source.Length; i++)
				{
					if (delimiters.IndexOf(source[i]) < 0)
						continue;
					if (i > start)
						tokens.Add(source.Substring(start, i - start));
					if (returnDelims)
						tokens.Add(source[i].ToString());
					start = i + 1;
				}
				if (source.Length > start)
					tokens.Add(source.Substring(start));
			}

			/// <summary>
			/// The number of tokens the string splits into.
			/// </summary>
			public int Count
			{
				get { return tokens.Count; }
			}

			public bool HasMoreTokens()
			{
				return position < tokens.Count;
			}

			public string NextToken()
			{
				if (!HasMoreTokens())
					throw new InvalidOperationException("No more tokens.");
				return (string)tokens[position++];
			}
		}

		public class ICollectionSupport
		{
			/// <summary>
			/// Copies the collection into the given array and returns it.
			/// </summary>
			public static object[] ToArray(ICollection collection, object[] objects)
			{
				collection.CopyTo(objects, 0);
				return objects;
			}
		}
	}
}
