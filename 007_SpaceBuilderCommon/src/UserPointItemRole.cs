using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// What an action (a UserPointItemKeys key) earns or costs the member who does it or whose
    /// content it touches: Points may be negative.
    /// </summary>
    [Serializable]
    public class UserPointItemRole
    {
        public string ItemKey { get; set; }

        /// <summary>
        /// The action's name, or the name of the resource that gives it in each language.
        /// </summary>
        public string ItemName { get; set; }

        public int Points { get; set; }

        public string GetMultilingualItemName(string language)
        {
            return ResourceManager.GetString(ItemName, language);
        }
    }
}
