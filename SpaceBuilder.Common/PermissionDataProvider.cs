using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base for the permission store: permission items and the grants of user roles and user
    /// ranks. One instance is built from the "PermissionDataProvider" entry in SPBConfig
    /// providers.
    /// </summary>
    public abstract class PermissionDataProvider
    {
        public static readonly string PermissionDataProviderName = "PermissionDataProvider";
        private static PermissionDataProvider _defaultInstance = null;

        static PermissionDataProvider()
        {
            CreateDefaultPermissionDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a PermissionDataProvider, because of the "as" cast.
        /// </summary>
        public static PermissionDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultPermissionDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider permissionProvider = config.Providers[PermissionDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(permissionProvider) as PermissionDataProvider;
        }

        public abstract List<PermissionItem> GetPermissionItems();

        public abstract void UpdatePermissionItemRolesInUserRole(int roleID, List<PermissionItemRole> itemRoles);
        public abstract void UpdatePermissionItemRolesInUserRank(int rank, List<PermissionItemRole> itemRoles);

        /// <summary>
        /// The role's grants in one application, keyed by item key. Permissions passes true for
        /// the admin screen, which must see the stored values.
        /// </summary>
        public abstract PermissionCollection GetPermissionItemRolesInUserRole(bool readFromWriteDB, int roleID, int applicationID);

        /// <summary>
        /// The rank's grants in one application, keyed by item key.
        /// </summary>
        public abstract PermissionCollection GetPermissionItemRolesInUserRank(int rank, int applicationID);

        #region helper method

        protected static PermissionItem PopulatePermissionItemFromIDataReader(IDataReader dr)
        {
            PermissionItem item = new PermissionItem();
            item.ItemKey = Convert.ToString(dr["ItemKey"]);
            item.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            item.EnabledInUserRole = Convert.ToBoolean(dr["EnabledInUserRole"]);
            item.EnabledInUserRank = Convert.ToBoolean(dr["EnabledInUserRank"]);
            item.EnabledPermissionLine = Convert.ToBoolean(dr["EnabledPermissionLine"]);
            return item;
        }

        /// <summary>
        /// A grant row joined with its item's columns.
        /// </summary>
        protected static PermissionItemRole PopulatePermissionItemRoleFromIDataReader(IDataReader dr)
        {
            PermissionItemRole itemRole = new PermissionItemRole(PopulatePermissionItemFromIDataReader(dr));
            itemRole.AllowType = (AllowTypes)Convert.ToInt32(dr["AllowType"]);
            itemRole.AllowedValue = Convert.ToSingle(dr["AllowedValue"]);
            itemRole.IsLocked = Convert.ToBoolean(dr["IsLocked"]);
            return itemRole;
        }

        #endregion
    }
}
