using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A user group; permissions are granted to groups.
    /// </summary>
    [Serializable]
    public class Role
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }
}
