using System.Collections.Generic;
using System.Text;

namespace SpaceBuilder.Caching
{
    /// <summary>
    /// Builds cache keys of the form "Prefix:Name-Value:Name-Value", the parts in the order given.
    /// For example "FriendsBlockIDs" with U=5, C=(empty), F=Good gives "FriendsBlockIDs:U-5:C-:F-Good".
    /// </summary>
    public static class CacheKeyGenerator
    {
        public static string Generate(string prefix, Dictionary<string, string> parts)
        {
            StringBuilder key = new StringBuilder(prefix);
            foreach (KeyValuePair<string, string> part in parts)
                key.Append(':').Append(part.Key).Append('-').Append(part.Value);
            return key.ToString();
        }

        /// <summary>
        /// One key for each combination of the parts' values. For example U=(5) and A=("", True)
        /// give "Prefix:U-5:A-" and "Prefix:U-5:A-True".
        /// </summary>
        public static List<string> Generate(string prefix, params KeyValuePair<string, List<string>>[] parts)
        {
            List<string> keys = new List<string> { prefix };
            foreach (KeyValuePair<string, List<string>> part in parts)
            {
                List<string> longerKeys = new List<string>();
                foreach (string key in keys)
                {
                    foreach (string value in part.Value)
                        longerKeys.Add(key + ":" + part.Key + "-" + value);
                }
                keys = longerKeys;
            }
            return keys;
        }
    }
}
