using System;
using System.Collections;
using System.Text;
using System.IO;

namespace MiroVel.VCards.Utils
{
	/// <summary>
	/// Utility class for String manipulations.
	/// </summary>
	public class StringUtil
	{
		/// <summary>
		/// Splits a string at the specified delimiter.
		/// 
		/// </summary>
		/// <param name="str">
		/// the string to be split
		/// </param>
		/// <param name="delim">
		/// the delimiter
		/// </param>
		/// <returns>
		/// an array of <code>String</code>, containing the separate pieces
		/// of the string
		/// </returns>
		public static string[] Split(string str, string delim)
		{
			SupportClass.Tokenizer stok = null;
			ArrayList tokl = null;
			
			// Only ';' uses delimiter-returning mode, so that empty fields between, before or
			// after semicolons are kept as empty strings; other delimiters drop empty pieces.
			if (delim.Equals(";"))
			{
				stok = new SupportClass.Tokenizer(str, delim, true);
				tokl = new ArrayList(stok.Count);
				bool inEmptyToken = false;
				
				int ctr = 0;
				
				while (stok.HasMoreTokens())
				{
					string tokn = stok.NextToken();
					if (tokn.Equals(delim))
					{
						// a delim at the beginning or right after another one ends an
						// empty token; a delim at the end starts one.
						if (ctr == 0 || inEmptyToken)
							tokl.Add("");
						if (!stok.HasMoreTokens())
							tokl.Add("");
						inEmptyToken = true;
					}
					else
					{
						tokl.Add(tokn);
						inEmptyToken = false;
						ctr = 1;
					}
				}
			}
			else
			{
				stok = new SupportClass.Tokenizer(str, delim);
				tokl = new ArrayList(stok.Count);
				
				while (stok.HasMoreTokens())
					tokl.Add(stok.NextToken());
			}
			
			string s = null;
			
			// repair tokens, so the if a delim occurs
			// after a backslash, it is not regarded as a delimiter.
			for (int i = 0; i < tokl.Count; i++)
			{
				s = (string) tokl[i];
				// A trailing backslash means the delimiter was escaped, so the piece is rejoined
				// with the next one, restoring the delimiter. The backslash is kept, and i is not
				// advanced, so chains such as "a\;b\;c" merge fully.
				if (s.Length > 0 && s[s.Length - 1] == '\\' && i < tokl.Count - 1)
				{
					s = s + delim + (string) tokl[i + 1];
					tokl[i] = s;
					tokl.RemoveAt(i + 1);
					i--;
				}
			}
			return ListToStringArray(tokl);
		}
		
		/// <summary>
		/// A convenience method that splits a String at a given character delimiter.
		/// </summary>
		/// <param name="str">
		/// the string to split
		/// </param>
		/// <param name="delim">
		/// the delimiter
		/// </param>
		/// <returns>
		/// the separate pieces of the string
		/// </returns>
		public static string[] Split(string str, char delim)
		{
			return Split(str, System.Convert.ToString(delim));
		}
		
		/// <summary>
		/// Converts an IList containing strings into an array of strings.
		/// </summary>
		public static string[] ListToStringArray(IList list)
		{
			string[] ret = new string[list.Count];
			// The preallocated array is passed in so the result is typed string[] rather than
			// object[].
			return (string[]) SupportClass.ICollectionSupport.ToArray(list, ret);
		}
		
		/// <summary>
		/// Splits a comma-delimited list of strings.
		/// </summary>
		/// <param name="str">
		/// a comma-delimited string
		/// </param>
		/// <returns>
		/// an array containing the pieces of the list
		/// </returns>
		public static string[] SplitList(string str)
		{
			return Split(str, ",");
		}
		
		
		/// <summary>
		/// Joins the specified list of strings into a comma-delimited string.
		/// </summary>
		public static string JoinList(ArrayList list)
		{
			string[] s = new string[list.Count];
			// Throws if the list holds anything other than strings.
			list.CopyTo(s);
			return JoinList(s);
		}
		
		/// <summary>
		/// Joins the strings in the given array into a comma-delimited string.
		/// </summary>
		public static string JoinList(string[] items)
		{
			StringBuilder buf = new StringBuilder();
			for (int i = 0; i < items.Length; i++)
			{
				buf.Append(items[i]);
				if (i < items.Length - 1)
					buf.Append(",");
			}
			
			return buf.ToString();
		}
		
		/// <summary>
		/// Joins the string in the given array, using the given character to
		/// separate them.
		/// </summary>
		public static string JoinList(string[] items, char separator)
		{
			StringBuilder buf = new StringBuilder();
			for (int i = 0; i < items.Length; i++)
			{
				buf.Append(items[i]);
				if (i < items.Length - 1)
					buf.Append(separator);
			}
			
			return buf.ToString();
		}
		
		
		/// <summary>
		/// Removes all whitespace characters from the supplied string.
		/// 
		/// </summary>
		/// <param name="datastr">
		/// the string from which the whitespace is to be removed
		/// </param>
		/// <returns>
		/// the supplied string minus any whitespace
		/// </returns>
		public static string RemoveWhiteSpace(string datastr)
		{
			// Works on the string's UTF-8 bytes, so only space, tab, CR and LF are
			// removed; other Unicode whitespace remains.
			sbyte[] bytes = SupportClass.ToSByteArray(SupportClass.ToByteArray(datastr));
			MemoryStream ostr = new MemoryStream(bytes.Length);
			
			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] != '\n' && bytes[i] != '\r' && bytes[i] != '\t' && bytes[i] != ' ')
				{
					ostr.WriteByte((byte) bytes[i]);
				}
			}
			
			return new string(SupportClass.ToCharArray(SupportClass.ToByteArray(SupportClass.ToSByteArray(ostr.ToArray()))));
		}
		
		/// <summary>
		/// Tests for a valid (non-<code>null</code> and non-empty) string.
		/// </summary>
		/// <param name="str">
		/// the string to test
		/// </param>
		/// <returns>
		/// <code>True</code>, if the supplied string is non-<code>null</code>
		/// and not empty; <code>false</code> otherwise.
		/// </returns>
		public static bool IsValidString(string str)
		{
			return (str != null && str.Length > 0);
		}
		
		/// <summary>
		/// Tests for a valid (non-<code>null</code> and non-empty) string array.
		/// </summary>
		/// <param name="str">
		/// the string array to test
		/// </param>
		/// <returns>
		/// <code>True</code>, if the supplied string array is non-<code>null</code>
		/// and not empty; <code>false</code> otherwise.
		/// </returns>
		public static bool IsValidStringArray(string[] str)
		{
			// An array holding only null or empty entries still counts as valid.
			return (str != null && str.Length > 0);
		}
	}
}
