namespace SpaceBuilder.Common
{
    /// <summary>
    /// User names by user ID.
    /// </summary>
    public static class UserID2UserNameDictionary
    {
        /// <summary>
        /// The user's name, or an empty string when there is no such user.
        /// </summary>
        public static string GetUserName(int userID)
        {
            User user = Users.GetUser(userID, false);
            return user == null ? string.Empty : user.UserName;
        }
    }
}
