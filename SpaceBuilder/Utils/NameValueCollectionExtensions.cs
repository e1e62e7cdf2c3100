using System.Collections.Specialized;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Typed reads of query strings and forms.
    /// </summary>
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// The value as an int, or defaultValue when it is missing or not a number.
        /// </summary>
        public static int GetInt(this NameValueCollection collection, string name, int defaultValue)
        {
            int value;
            return int.TryParse(collection[name], out value) ? value : defaultValue;
        }
    }
}
