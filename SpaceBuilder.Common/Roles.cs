using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Reads roles and users' role memberships through UserDataProvider, cached.
    /// </summary>
    public static class Roles
    {
        /// <summary>
        /// The role, or null when no role has this ID.
        /// </summary>
        public static Role GetRole(int roleID, bool isRealTime)
        {
            string cacheKey = "Role:" + roleID;
            Role role = CacheRepository.Get(cacheKey, isRealTime) as Role;
            if (role == null)
            {
                role = UserDataProvider.Instance().GetRole(roleID);
                CacheRepository.Add(cacheKey, role, CachingExpirationTypes.RelativelyStatic);
            }
            return role;
        }

        /// <summary>
        /// The IDs of the roles the user belongs to; empty for none.
        /// </summary>
        public static ICollection<int> GetUserRoleIDs(int userID, bool isRealTime)
        {
            string cacheKey = "UserRoleIDs:" + userID;
            List<int> roleIDs = CacheRepository.Get(cacheKey, isRealTime) as List<int>;
            if (roleIDs == null)
            {
                roleIDs = UserDataProvider.Instance().GetUserRoleIDs(userID);
                CacheRepository.Add(cacheKey, roleIDs, CachingExpirationTypes.UserModifiable);
            }
            return roleIDs;
        }
    }
}
