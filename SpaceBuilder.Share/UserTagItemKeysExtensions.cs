using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// The share module's user tag item keys; a member's own shares carry his tags in
    /// spb_UserShareThreadsInUserTags.
    /// </summary>
    public static class UserTagItemKeysExtensions
    {
        public static string UserShareThread(this UserTagItemKeys userTagItemKeys)
        {
            return "UserShareThread";
        }
    }
}
