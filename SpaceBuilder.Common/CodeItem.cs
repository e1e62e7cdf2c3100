/*
 * Holds one item of a code set and works out its display name for a language. GetMultilingualName
 * reads the site settings. When multilingual mode is on, it looks in the per-language name table,
 * which the CodeItemNameRes property fetches from CodeItems on every read. If the mode is off, or
 * no matching entry exists, it returns the plain Name.
 */
using System;
using SpaceBuilder.Common;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Used to represent a code item.
    /// </summary>
    [Serializable]
    public class CodeItem : SPBEntity
    {
        private string _CodeSetCode;
        private int _ItemID;
        private int _ParentItemID;
        private string _Name;
        private int _DisplayOrder;
        private int _Depth;

        public string CodeSetCode
        {
            get { return _CodeSetCode; }
            set { _CodeSetCode = value; }
        }

        public int ItemID
        {
            get { return _ItemID; }
            set { _ItemID = value; }
        }

        public int ParentItemID
        {
            get { return _ParentItemID; }
            set { _ParentItemID = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public int DisplayOrder
        {
            get { return _DisplayOrder; }
            set { _DisplayOrder = value; }
        }

        public int Depth
        {
            get { return _Depth; }
            set { _Depth = value; }
        }

        /// <summary>
        /// Lookup order is the requested language, then the site default language, then Name. For
        /// example, if the table holds only "en" and "fr" and the default is "en", a request for
        /// "de" returns the "en" entry. A null languageCode throws from Dictionary.ContainsKey once
        /// a non-null table comes back.
        /// </summary>
        public string GetMultilingualName(string languageCode)
        {
            if (SiteSettingsManager.GetSiteSettings().EnableMultilingual)
            {
                string DefaultLanguage = SiteSettingsManager.GetSiteSettings().DefaultLanguage;

                if (CodeItemNameRes != null)
                {
                    if (CodeItemNameRes.ContainsKey(languageCode))
                        return CodeItemNameRes[languageCode];
                    else if (CodeItemNameRes.ContainsKey(DefaultLanguage))
                        return CodeItemNameRes[DefaultLanguage];
                }
            }
            
            return this.Name;
        }

        public Dictionary<string, string> CodeItemNameRes
        {
            get
            {
                return CodeItems.GetCodeItemNameRes(this.CodeSetCode, this.ItemID);
            }
        }
    }
}
