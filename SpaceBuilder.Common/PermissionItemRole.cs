using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// One role's or rank's grant of one permission item: allowed, refused or not set, with the
    /// allowed value when the item has a permission line (a limit such as a size or a count).
    /// </summary>
    [Serializable]
    public class PermissionItemRole
    {
        public PermissionItemRole(PermissionItem item)
        {
            ItemKey = item.ItemKey;
            EnabledPermissionLine = item.EnabledPermissionLine;
        }

        /// <summary>
        /// The key of the granted item.
        /// </summary>
        public string ItemKey { get; set; }

        public AllowTypes AllowType { get; set; }

        /// <summary>
        /// Compared against the requested value only when EnabledPermissionLine is set.
        /// </summary>
        public float AllowedValue { get; set; }
        public bool IsLocked { get; set; }
        public bool EnabledPermissionLine { get; set; }

        /// <summary>
        /// Folds another grant of the same item into this one, as a user's roles and rank are
        /// combined: a refusal wins over an allowance, and an allowance over NotSet; when both
        /// allow, the larger allowed value is kept.
        /// </summary>
        public void Merge(PermissionItemRole other)
        {
            if (other.AllowType == AllowTypes.Refuse)
            {
                AllowType = AllowTypes.Refuse;
            }
            else if (other.AllowType == AllowTypes.Allow)
            {
                if (AllowType == AllowTypes.Allow)
                {
                    if (other.AllowedValue > AllowedValue)
                        AllowedValue = other.AllowedValue;
                }
                else if (AllowType == AllowTypes.NotSet)
                {
                    AllowType = AllowTypes.Allow;
                    AllowedValue = other.AllowedValue;
                }
            }
        }

        public PermissionItemRole Clone()
        {
            return (PermissionItemRole)MemberwiseClone();
        }
    }
}
