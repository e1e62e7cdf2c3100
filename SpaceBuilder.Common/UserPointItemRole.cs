using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The points rule of an action (a UserPointItemKeys key): the points a user gets for it, or
    /// loses when the number is negative.
    /// </summary>
    [Serializable]
    public class UserPointItemRole
    {
        public string ItemKey { get; set; }

        public string ItemName { get; set; }

        public int Points { get; set; }

        /// <summary>
        /// The action's name in the language: the resource "UserPointItem_{ItemKey}", else ItemName.
        /// </summary>
        public string GetMultilingualItemName(string languageCode)
        {
            string resourceName = "UserPointItem_" + ItemKey;
            string name = ResourceManager.GetString(resourceName, languageCode);
            return name == resourceName ? ItemName : name;
        }
    }
}
