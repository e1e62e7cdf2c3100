/*
 * Adds vote-specific key strings to the shared PermissionItemKeys and UserPointItemKeys types as
 * extension methods, so callers write keys.CreateVoteThread() instead of a literal. Each method
 * ignores its receiver and returns a fixed string, so the call works even on a null reference.
 */
using SpaceBuilder.Common;


namespace SpaceBuilder.Vote
{
    public static class PermissionItemKeysExtensions
    {
        public static string CreateClubVoteThread(this PermissionItemKeys permissionItemKeys)
        {
            return "CreateClubVoteThread";
        }
    }

    public static class UserPointItemKeysExtensions
    {
        /// <summary>
        /// The returned text is the key itself; changing a string changes the key used by every
        /// caller of that method.
        /// </summary>
        public static string CreateVoteThread(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateVoteThread";
        }

        public static string DeleteVoteThread(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteVoteThread";
        }

        public static string JoinVoteThread(this UserPointItemKeys userPointItemKeys)
        {
            return "JoinVoteThread";
        }

        public static string CreateVoteComment(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateVoteComment";
        }

        public static string DeleteVoteComment(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteVoteComment";
        }

        public static string RecommendedVoteThread(this UserPointItemKeys userPointItemKeys)
        {
            return "RecommendedVoteThread";
        }
    }
}
