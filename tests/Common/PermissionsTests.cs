/*
 * Resolves a user's permissions for application 6199 from grants stored per role and per rank,
 * after storing the items, roles, user, rank and memberships with SQL. The merged result is
 * checked with Validate, the admin and cached views of role grants are read back, and a change to
 * a role's grants is shown to reach the user's resolved permissions.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class PermissionsTests
    {
        [Fact]
        public void AUsersPermissionsMergeTheGrantsOfHisRolesAndHisRank()
        {
            // Items of an application of the test's own; the roles and the user are stored as the
            // user administration would.
            Database.Execute("insert into spb_PermissionItems (ItemKey, ApplicationID, EnabledInUserRole, EnabledInUserRank, EnabledPermissionLine) values ('i6-Post', 6199, 1, 1, 1), ('i6-Delete', 6199, 1, 0, 0)");
            Database.Execute("insert into spb_Roles (RoleID, RoleName) values (6101, 'i6-writers'), (6102, 'i6-guests'), (6103, 'i6-new')");
            Database.StoreUser(6121, "perm-user");
            Database.Execute("update spb_Users set `Rank` = 3 where UserID = 6121");
            Database.Execute("insert into spb_UsersInRoles (UserID, RoleID) values (6121, 6101), (6121, 6102)");
            Dictionary<string, PermissionItem> items = Permissions.GetPermissionItems().ToDictionary(i => i.ItemKey);

            Assert.Equal(241, items["CreateClubVoteThread"].ApplicationID);
            Assert.Equal(new[] { "i6-Post" }, Permissions.GetPermissionItemsCanAssociateWithUserRank(6199).Select(i => i.ItemKey));
            Permissions.UpdatePermissionItemRolesInRole(6101, new List<PermissionItemRole> {
                new PermissionItemRole(items["i6-Post"]) { AllowType = AllowTypes.Allow, AllowedValue = 5 },
                new PermissionItemRole(items["i6-Delete"]) { AllowType = AllowTypes.Allow, IsLocked = true } });
            // The guests role refuses i6-Delete, which the writers role allows and locks.
            Permissions.UpdatePermissionItemRolesInRole(6102, new List<PermissionItemRole> { new PermissionItemRole(items["i6-Delete"]) { AllowType = AllowTypes.Refuse } });
            // Rank 3, the user's rank, allows i6-Post up to 10.
            Permissions.UpdatePermissionItemRolesInUserRank(3, new List<PermissionItemRole> { new PermissionItemRole(items["i6-Post"]) { AllowType = AllowTypes.Allow, AllowedValue = 10 } });

            PermissionCollection permissions = Permissions.ResolveUserPermission(Users.GetUser(6121, true), 6199);

            // The rank's 10, not the writers' 5, sets the limit here: 10 passes and 11 fails.
            Assert.True(permissions.Validate("i6-Post", 10));
            Assert.False(permissions.Validate("i6-Post", 11));
            // With writers allowing i6-Delete and guests refusing it, the resolved result refuses.
            Assert.False(permissions.Validate("i6-Delete"));
            PermissionItemRole stored = Permissions.GetPermissionItemRolesInUserRoleForAdmin(6101, 6199)["i6-Delete"];
            Assert.True(stored.IsLocked && stored.AllowType == AllowTypes.Allow);
            Assert.Equal(5, Permissions.GetPermissionItemRolesInUserRoleForAdmin(6101, 6199)["i6-Post"].AllowedValue);
            // Rank 3 has no grants for application 241.
            Assert.Equal(0, Permissions.GetPermissionItemRolesInUserRank(3, 241).Count);
            // The writers may post more: the group's and the user's cached permissions follow.
            Permissions.UpdatePermissionItemRolesInRole(6101, new List<PermissionItemRole> { new PermissionItemRole(items["i6-Post"]) { AllowType = AllowTypes.Allow, AllowedValue = 20 } });
            Assert.Equal(20, Permissions.GetPermissionItemRolesInUserRole(6101, 6199)["i6-Post"].AllowedValue);
            // The writers now allow 20, more than the rank's 10, and the user's resolved
            // permissions pass 20.
            Assert.True(Permissions.ResolveUserPermission(Users.GetUser(6121, true), 6199).Validate("i6-Post", 20));
            // Role 6103 has no grants; read with true, the item comes back as NotSet.
            Assert.Equal(AllowTypes.NotSet, Permissions.GetPermissionItemRolesInUserRole(6103, 6199, true)["i6-Delete"].AllowType);
        }
    }
}
