/*
 * Maps item keys to PermissionItemRole entries for one application ID and answers whether a key is
 * allowed. Add and the indexer setter overwrite an existing entry, while the indexer getter throws
 * KeyNotFoundException for an unknown key. Merge folds another collection into this one, and Clone
 * builds a new collection holding clones of every role.
 */
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    [System.Serializable]
    public class PermissionCollection
    {
        private Dictionary<string, PermissionItemRole> roles = new Dictionary<string, PermissionItemRole>();
        private int applicationID;
        public PermissionCollection()
        {
        }
        public PermissionItemRole this[string itemKey]
        {
            get
            {
                return roles[itemKey];
            }
            set
            {
                roles[itemKey] = value;
            }
        }
        public bool ContainsKey(string itemKey)
        {
            if (roles.ContainsKey(itemKey)) return true;
            else return false;
        }
        public void Remove(string itemKey)
        {
            roles.Remove(itemKey);
        }
        public void Add(string itemKey, PermissionItemRole itemRole)
        {
            // Assigning through the indexer replaces a duplicate key instead of throwing as
            // Dictionary.Add would.
            this.roles[itemKey] = itemRole;
        }
        public int Count
        {
            get
            {
                return roles.Count;
            }
        }
        public int ApplicationID
        {
            get
            {
                return applicationID;
            }
            set
            {
                applicationID = value;
            }
        }
        /// <summary>
        /// On a shared key, the role already held here is merged in place; a key found only in the
        /// other collection gets a clone of its role. The other collection's ApplicationID is
        /// ignored, and only this instance is locked.
        /// </summary>
        public void Merge(PermissionCollection otherPermissions)
        {
            lock (this)
            {
                foreach (KeyValuePair<string, PermissionItemRole> entry in otherPermissions.roles)
                {
                    if (ContainsKey(entry.Key))
                        this[entry.Key].Merge(entry.Value);
                    else
                        Add(entry.Key, entry.Value.Clone());
                }
            }
        }
        public bool Validate(string itemKey)
        {
            return Validate(itemKey, 0.0F);
        }
        /// <summary>
        /// Returns true only when the key exists, its AllowType is Allow, and either the permission
        /// line is disabled or AllowedValue is at least the requested value. For example,
        /// AllowedValue 5 passes a request of 3 but fails a request of 8. The one-argument overload
        /// asks for 0.
        /// </summary>
        public bool Validate(string itemKey, float allowedValue)
        {
            bool hasResult = false;
            if (ContainsKey(itemKey))
            {
                PermissionItemRole role = this[itemKey];
                if (role.AllowType == AllowTypes.Allow)
                {
                    if (role.EnabledPermissionLine)
                    {
                        if (role.AllowedValue >= allowedValue)
                            hasResult = true;
                    }
                    else
                        hasResult = true;
                }
            }
            return hasResult;
        }
        public PermissionCollection Clone()
        {
            PermissionCollection newCollection = new PermissionCollection();
            newCollection.ApplicationID = ApplicationID;
            foreach (KeyValuePair<string, PermissionItemRole> entry in roles)
            {
                newCollection.Add(entry.Key, entry.Value.Clone());
            }
            return newCollection;
        }
    }
}
