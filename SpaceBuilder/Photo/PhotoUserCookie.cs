using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// The photo categories whose password a visitor has given, kept in his UserCookie as
    /// "PhotoCategories": their IDs separated by commas.
    /// </summary>
    public static class PhotoUserCookie
    {
        /// <summary>
        /// Whether the visitor has given the password of the category.
        /// </summary>
        public static bool AuthorizePhotoCatetoryID(UserCookie userCookie, int categoryID)
        {
            string categoryIDs = userCookie["PhotoCategories"];
            if (string.IsNullOrEmpty(categoryIDs))
                return false;
            return System.Array.IndexOf(categoryIDs.Split(','), categoryID.ToString()) >= 0;
        }
    }
}
