/*
 * Holds one region record (code, parent code, name, postal code, depth, child count and display
 * order) and reaches related data through the static Areas helper. Parent looks up the area named
 * by ParentCode. The two name dictionaries come from Areas.GetAreaNameRes, and the multilingual
 * name methods pick an entry from them, falling back to the plain name. Childs is a list the
 * object creates on first read.
 */
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 地区
    /// </summary>
    [System.Serializable]
    public class Area : SPBEntity
    {
        /// <summary>
        /// 地区编码
        /// </summary>
        private string areaCode;
        public string AreaCode
        {
            get { return areaCode; }
            set { areaCode = value; }
        }

        /// <summary>
        /// 上级地区编码
        /// </summary>
        private string parentCode = string.Empty;
        public string ParentCode
        {
            get { return parentCode; }
            set { parentCode = value; }
        }

        /// <summary>
        /// 地区中文名
        /// </summary>
        private string name = string.Empty;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 地区邮编
        /// </summary>
        private string postCode;
        public string PostCode
        {
            get { return postCode; }
            set { postCode = value; }
        }

        /// <summary>
        /// 地区深度
        /// </summary>
        private int depth = 0;
        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        private int childCount;
        /// <summary>
        /// 子地区数
        /// </summary>
        public int ChildCount
        {
            get { return childCount; }
            set { childCount = value; }
        }

        /// <summary>
        /// 顺序
        /// </summary>
        private int displayOrder = 0;
        public int DisplayOrder
        {
            get { return displayOrder; }
            set { displayOrder = value; }
        }

        /// <summary>
        /// 获取地区实体的特定语言的显示名称
        /// </summary>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public string GetMultilingualAreaName(string languageCode)
        {
            // Resolution order is the requested language, then the site's DefaultLanguage, then
            // the name field. For example, with multilingual on and the requested code missing
            // from the dictionary, the default-language entry is returned if present, otherwise
            // Name. With multilingual off, or a null dictionary, Name is returned directly.
            if (SiteSettingsManager.GetSiteSettings().EnableMultilingual)
            {
                if (AreaNameRes != null)
                {
                    if (AreaNameRes.ContainsKey(languageCode))
                        return AreaNameRes[languageCode];
                    else
                    {
                        string _defaultLanguageCode = SiteSettingsManager.GetSiteSettings().DefaultLanguage;
                        if (AreaNameRes.ContainsKey(_defaultLanguageCode))
                            return AreaNameRes[_defaultLanguageCode];
                    }
                }
            }
            // Reached when multilingual is off, the dictionary is null, or neither the requested
            // nor the default language has an entry.
            return name;
        }
        /// <summary>
        /// Same lookup and fallback as GetMultilingualAreaName, but reads the admin dictionary that
        /// GetAreaNameRes returns when passed true.
        /// </summary>
        public string GetMultilingualAreaNameForAdmin(string languageCode)
        {
            if (SiteSettingsManager.GetSiteSettings().EnableMultilingual)
            {
                if (AreaNameResForAdmin != null)
                {
                    if (AreaNameResForAdmin.ContainsKey(languageCode))
                        return AreaNameResForAdmin[languageCode];
                    else
                    {
                        string _defaultLanguageCode = SiteSettingsManager.GetSiteSettings().DefaultLanguage;
                        if (AreaNameResForAdmin.ContainsKey(_defaultLanguageCode))
                            return AreaNameResForAdmin[_defaultLanguageCode];
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Each read calls Areas.GetAreaNameRes again, and the lookup methods above read the
        /// property several times per call.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> AreaNameRes
        {
            get
            {
                return Areas.GetAreaNameRes(areaCode, false);
            }
        }

        public System.Collections.Generic.Dictionary<string, string> AreaNameResForAdmin
        {
            get
            {
                return Areas.GetAreaNameRes(areaCode, true);
            }
        }

        /// <summary>
        /// 父地区实体
        /// </summary>
        public Area Parent
        {
            get
            {
                // A null or empty ParentCode means no parent. Otherwise the parent is fetched by
                // code through Areas.GetArea, with true as the second argument.
                if (!string.IsNullOrEmpty(ParentCode))
                    return Areas.GetArea(ParentCode, true);
                else
                    return null;
            }
        }

        private List<Area> childs;
        /// <summary>
        /// 下级地区实体
        /// </summary>
        public List<Area> Childs
        {
            get
            {
                // Created on first access so callers can add children without a null check. The
                // list is independent of ChildCount, which is a plain stored number.
                if (childs == null)
                    childs = new List<Area>();
                return childs;
            }
        }
    }
}
