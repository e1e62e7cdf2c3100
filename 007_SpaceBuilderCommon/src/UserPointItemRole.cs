using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The points an action gives (or, when negative, costs): an &lt;add itemKey=".." itemName=".."
    /// points=".." /&gt; of the &lt;userPointItems&gt; section of the site's configuration.
    /// </summary>
    [Serializable]
    public class UserPointItemRole
    {
        public string ItemKey { get; set; }

        public string ItemName { get; set; }

        public int Points { get; set; }

        /// <summary>
        /// The item's name in the language when the site is multilingual (ItemName is then the
        /// name of its text in the resources), else ItemName.
        /// </summary>
        public string GetMultilingualItemName(string languageCode)
        {
            if (SiteSettingsManager.GetSiteSettings().EnableMultilingual)
                return ResourceManager.GetString(ItemName, languageCode);
            return ItemName;
        }
    }
}
