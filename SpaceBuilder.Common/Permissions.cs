/*
 * Serves permission data for groups, ranks and users, reading through a shared cache and going to
 * PermissionDataProvider on a miss. The full item list is cached under a fixed key. The group and
 * per-user collections are cached under keys that embed a static update counter, which both update
 * methods bump after writing, so later reads build new keys and reload. ResolveUserPermission sits
 * on top: it merges the user's cached group collections into a fresh collection, adds the rank
 * collection when the rank is positive, and caches the result per user and application.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.UI;

using SpaceBuilder.Caching;
using System.Drawing.Imaging;
using System.Web;

namespace SpaceBuilder.Common
{
    public class Permissions
    {
        /// <summary>
        /// 获取权限列表
        /// </summary>
        /// <returns></returns>
        public static List<PermissionItem> GetPermissionItems()
        {
            List<PermissionItem> _items = null;

            // Every cache read in this class passes false as the second argument; the as cast
            // turns a miss, or a stored value of another type, into null.
            _items = CacheRepository.Get(GetCacheKey_PermissionItems, false) as List<PermissionItem>;

            if (_items == null)
            {
                _items = PermissionDataProvider.Instance().GetPermissionItems();

                // This key does not embed the update counter, so updating group or rank
                // permissions leaves the cached list in place.
                CacheRepository.Add(GetCacheKey_PermissionItems, _items, CachingExpirationTypes.UntilChanged);
            }

            return _items;
        }


        public static List<PermissionItem> GetPermissionItemsCanAssociateWithUserRole(int applicationID)
        {
            List<PermissionItem> _items = GetPermissionItems();

            List<PermissionItem> _returnItems = new List<PermissionItem>();

            foreach (var item in _items)
            {
                // An applicationID of -1 takes items of every application, 0 or more takes only
                // that application, and any other negative value matches nothing; for example, -1
                // returns every item whose EnabledInUserRole is true.
                if (((applicationID >= 0 && item.ApplicationID == applicationID) || (applicationID == -1)) && item.EnabledInUserRole)
                {
                    _returnItems.Add(item);
                }
            }

            return _returnItems;

        }

        public static List<PermissionItem> GetPermissionItemsCanAssociateWithUserRank(int applicationID)
        {
            List<PermissionItem> _items = GetPermissionItems();

            List<PermissionItem> _returnItems = new List<PermissionItem>();

            foreach (var item in _items)
            {
                // Same application filter as the group variant, gated by EnabledInUserRank
                // instead.
                if (((applicationID >= 0 && item.ApplicationID == applicationID) || (applicationID == -1)) && item.EnabledInUserRank)
                {
                    _returnItems.Add(item);
                }
            }

            return _returnItems;

        }


        /// <summary>
        /// The update counts towards the cached group and user permission keys, so that cached
        /// readers get the stored values.
        /// </summary>
        public static void UpdatePermissionItemRolesInRole(int roleID, List<PermissionItemRole> itemRoles)
        {
            PermissionDataProvider.Instance().UpdatePermissionItemRolesInUserRole(roleID, itemRoles);
            // The bump comes after the write: bumping first would let a reader build the new key
            // and cache data read before the write under it. Interlocked keeps concurrent bumps
            // from being lost, and at int.MaxValue the counter wraps to int.MinValue.
            Interlocked.Increment(ref updateCount);
        }

        public static void UpdatePermissionItemRolesInUserRank(int rank, List<PermissionItemRole> itemRoles)
        {
            PermissionDataProvider.Instance().UpdatePermissionItemRolesInUserRank(rank, itemRoles);
            Interlocked.Increment(ref updateCount);
        }

        /// <summary>
        /// Counts the updates of group and rank permissions; it is part of the group and user
        /// permission keys.
        /// </summary>
        private static int updateCount;


        /// <summary>
        /// On a miss the provider is called with false as its first argument, and the result is
        /// cached until changed under a key of group, application and update counter.
        /// </summary>
        public static PermissionCollection GetPermissionItemRolesInUserRole(int roleID, int applicationID)
        {

            string _key = GetCacheKey_PermissionItemRolesInUserRole(roleID, applicationID);

            PermissionCollection _permissionRoles = null;

            _permissionRoles = CacheRepository.Get(_key, false) as PermissionCollection;

            if (_permissionRoles == null)
            {
                _permissionRoles = PermissionDataProvider.Instance().GetPermissionItemRolesInUserRole(false, roleID, applicationID);

                CacheRepository.Add(_key, _permissionRoles, CachingExpirationTypes.UntilChanged);
            }

            return _permissionRoles;
        }

        /// <summary>
        /// 获取PermissionItemRoles，用于管理界面
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="applicationID"></param>
        /// <returns></returns>
        public static PermissionCollection GetPermissionItemRolesInUserRoleForAdmin(int roleID, int applicationID)
        {
            // Skips the cache and reads the provider on every call, passing true where the cached
            // read passes false.
            return PermissionDataProvider.Instance().GetPermissionItemRolesInUserRole(true, roleID, applicationID);
        }

        /// <summary>
        /// 根据用户组获取权限项
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="applicationID"></param>
        /// <returns></returns>
        public static PermissionCollection GetPermissionItemRolesInUserRole(int roleID, int applicationID, bool returnDefaultIsNotExists)
        {

            PermissionCollection _perms = GetPermissionItemRolesInUserRole(roleID, applicationID);

            // A group with any stored entries gets the cached collection as is;
            // returnDefaultIsNotExists only matters when it is empty.
            if (_perms.Count > 0)
            {
                return _perms;
            }
            else
            {

                if (returnDefaultIsNotExists)
                {
                    Role _role = Roles.GetRole(roleID, false);

                    // For an unknown group no defaults are added and the empty collection itself
                    // is returned.
                    if (_role != null)
                    {
                        // The defaults go into a copy, never into the cached collection.
                        _perms = _perms.Clone();
                        List<PermissionItem> _items = GetPermissionItemsCanAssociateWithUserRole(applicationID);

                        if (_items != null)
                        {
                            PermissionItemRole _itemRole;
                            foreach (PermissionItem item in _items)
                            {
                                _itemRole = new PermissionItemRole(item);

                                _itemRole.AllowType = AllowTypes.NotSet;
                                _itemRole.AllowedValue = 0;
                                _itemRole.IsLocked = false;
                                // Indexing by ItemKey means a later item with the same key
                                // replaces the earlier default.
                                _perms[item.ItemKey] = _itemRole;
                            }
                        }

                    }

                }

                return _perms;
            }

        }


        public static PermissionCollection GetPermissionItemRolesInUserRank(int rank, int applicationID)
        {
            // Unlike the group read, this goes to the provider on every call.
            return PermissionDataProvider.Instance().GetPermissionItemRolesInUserRank(rank, applicationID);
        }

        /// <summary>
        /// 为用户决定权限
        /// </summary>
        /// <param name="user"></param>
        /// <param name="applicationID"></param>
        /// <returns></returns>
        public static PermissionCollection ResolveUserPermission(User user, int applicationID)
        {

            // A null user is treated as user ID 0 for both the key and the group lookup, so all
            // calls without a user share one cached entry per application.
            string _key = GetCacheKey_UserPermission(user != null ? user.UserID : 0, applicationID);

            PermissionCollection _permissions = null;

            _permissions = CacheRepository.Get(_key, false) as PermissionCollection;

            if (_permissions == null)
            {
                _permissions = new PermissionCollection();

                _permissions.ApplicationID = applicationID;

                ICollection<int> _roleIDCollection = Roles.GetUserRoleIDs((user != null ? user.UserID : 0), false);

                PermissionCollection _permissionsInRole;
                // Groups are merged in the order Roles.GetUserRoleIDs returns them, each read
                // through the cached group read.
                foreach (int _roleID in _roleIDCollection)
                {
                    _permissionsInRole = GetPermissionItemRolesInUserRole(_roleID, applicationID);

                    _permissions.Merge(_permissionsInRole);
                }

                // The rank collection is merged after every group, and only for a user whose Rank
                // is above 0; a null user or rank 0 gets group permissions alone.
                if (user != null&&user.Rank>0)
                {
                    PermissionCollection _permissionsInRank = GetPermissionItemRolesInUserRank(user.Rank, applicationID);

                    _permissions.Merge(_permissionsInRank);
                }

                // The merged result is cached until changed, so a change to the user's groups
                // shows only after this key is removed; an update of a group's or a rank's
                // permissions changes the key.
                CacheRepository.Add(_key, _permissions, CachingExpirationTypes.UntilChanged);
            }
            return _permissions;

        }

        private static string GetCacheKey_PermissionItems
        {
            get
            {
                return "PermissionItems";
            }
        }

        private static string GetCacheKey_PermissionItemRolesInUserRole(int roleID, int applicationID)
        {
            // Example: group 3 in application 0 gives "PermissionItemRolesInUserRole:3-0:0" before
            // any update.
            return string.Format("PermissionItemRolesInUserRole:{0}-{1}:{2}", roleID, applicationID, updateCount);
        }

        private static string GetCacheKey_UserPermission(int userID, int applicationID)
        {
            // Example: anonymous user in application 2 gives "UserPermission:0-2:0" before any
            // update.
            return string.Format("UserPermission:{0}-{1}:{2}", userID, applicationID, updateCount);
        }

        private static string GetCacheKey_PermissionItemRolesInUserRank(int rank, int applicationID)
        {
            // Unlike the group and user keys, this one does not embed the update counter.
            return string.Format("PermissionItemRolesInUserRank:{0}-{1}", rank, applicationID);
        }
    }

    /// <summary>
    /// Permission item whose two flags decide which of the filters above admit it:
    /// EnabledInUserRole for the group list, EnabledInUserRank for the rank list.
    /// </summary>
    [Serializable]
    public class PermissionItem : OperationItem
    {
        private bool enabledInUserRole;

        public bool EnabledInUserRole
        {
            get { return enabledInUserRole; }
            set { enabledInUserRole = value; }
        }

        private bool enabledInUserRank;

        public bool EnabledInUserRank
        {
            get { return enabledInUserRank; }
            set { enabledInUserRank = value; }
        }

        /// <summary>
        /// 是否允许后台为用户组设置使用此功能的权限?
        /// </summary>
        private bool enabledPermissionLine = false;

        /// <summary>
        /// 是否允许后台为用户组设置使用此功能的权限?
        /// </summary>
        public bool EnabledPermissionLine
        {
            get { return enabledPermissionLine; }
            set { enabledPermissionLine = value; }
        }

    }
}
