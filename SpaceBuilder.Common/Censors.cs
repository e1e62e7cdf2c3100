using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Replaces censored words in what users post. The words are listed in the &lt;censors&gt;
    /// section of the site's configuration: &lt;add word="..." replacement="..." /&gt;; without a
    /// replacement a word becomes as many '*' as it has characters.
    /// </summary>
    public static class Censors
    {
        private static readonly Regex censorRegex;
        private static readonly Dictionary<string, string> replacements = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        static Censors()
        {
            List<string> patterns = new List<string>();
            XElement censors = SPBConfig.Instance().XmlRootElement.Element("censors");
            if (censors != null)
            {
                foreach (XElement add in censors.Elements("add"))
                {
                    string word = (string)add.Attribute("word");
                    if (string.IsNullOrEmpty(word) || replacements.ContainsKey(word))
                        continue;
                    string replacement = (string)add.Attribute("replacement");
                    replacements[word] = replacement ?? new string('*', word.Length);
                    patterns.Add(Regex.Escape(word));
                }
            }

            // Longer words first, so that a word containing a shorter one is replaced whole.
            patterns.Sort((a, b) => b.Length.CompareTo(a.Length));
            if (patterns.Count > 0)
                censorRegex = new Regex(string.Join("|", patterns), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The text with every censored word, in any letter case, replaced.
        /// </summary>
        public static string CensorPost(string text)
        {
            if (string.IsNullOrEmpty(text) || censorRegex == null)
                return text;
            return censorRegex.Replace(text, m => replacements[m.Value]);
        }
    }
}
