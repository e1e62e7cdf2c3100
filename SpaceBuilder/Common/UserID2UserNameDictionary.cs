namespace SpaceBuilder.Common
{
    /// <summary>
    /// User names by user ID, for URLs that name the user.
    /// </summary>
    public static class UserID2UserNameDictionary
    {
        /// <summary>
        /// The user's name; empty when no user has this ID.
        /// </summary>
        public static string GetUserName(int userID)
        {
            User user = Users.GetUser(userID, false);
            return user == null ? string.Empty : user.UserName;
        }
    }
}
