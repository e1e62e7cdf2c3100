#region


#endregion

namespace SpaceBuilder.Photo
{
    #region TagUserInPhoto

    /// <summary>
    /// Extension methods for UserTagItemKeys
    /// </summary>
    public static class UserTagItemKeysExtensions
    {
        /// <summary>
        /// Returns key name of Photo
        /// </summary>
        /// <param name="userTagItemKeys"></param>
        /// <returns></returns>
        public static string Photo(this Common.UserTagItemKeys userTagItemKeys)
        {
            // The key is a fixed string and the receiver is never read, so a null UserTagItemKeys
            // still returns "Photo".
            return "Photo";
        }
    }

    #endregion
}
