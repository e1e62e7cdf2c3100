using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The themes of the site and the widget zones of their pages, read from every file named
    /// Theme.config under ~/Themes:
    /// <code>
    /// &lt;theme name="Default" presentAreaID="1" isDefault="true"&gt;
    ///   &lt;page code="Home" layout="12"&gt;
    ///     &lt;zone id="1" layoutIndex="1" columnNumber="1" displayOrder="1" isFrozen="true"/&gt;
    ///     &lt;zone id="2" layoutIndex="2" columnNumber="1" displayOrder="2"/&gt;
    ///   &lt;/page&gt;
    /// &lt;/theme&gt;
    /// </code>
    /// Zone IDs are unique across all themes; a page's layout has one character per layout index.
    /// </summary>
    public static class Themes
    {
        /// <summary>
        /// The theme of the area with that name; when there is none and returnDefaultIfNotExists
        /// is set, the area's default theme; otherwise null.
        /// </summary>
        public static Theme GetTheme(int presentAreaID, string themeName, bool isRealTime, bool returnDefaultIfNotExists)
        {
            List<Theme> themes = GetThemes(isRealTime);
            Theme theme = themes.Find(n => n.PresentAreaID == presentAreaID && n.Name == themeName);
            if (theme == null && returnDefaultIfNotExists)
                theme = themes.Find(n => n.PresentAreaID == presentAreaID && n.IsDefault);
            return theme;
        }

        /// <summary>
        /// The layout of a theme's page; empty when the theme has no such page. Owners have no
        /// layout of their own, so every owner gets the page's layout from the theme file.
        /// </summary>
        public static string GetOwnerLayout(int ownerID, string theme, string pageCode, bool isRealTime)
        {
            foreach (Theme t in GetThemes(isRealTime))
            {
                if (t.Name == theme && t.Layouts.ContainsKey(pageCode))
                    return t.Layouts[pageCode];
            }
            return string.Empty;
        }

        /// <summary>
        /// The zones at one layout index of a theme's page, in display order; empty when there
        /// are none.
        /// </summary>
        public static IList<WidgetZone> GetWidgetZones(string theme, string pageCode, int layoutIndex, bool isRealTime)
        {
            List<WidgetZone> zones = new List<WidgetZone>();
            foreach (Theme t in GetThemes(isRealTime))
            {
                if (t.Name != theme)
                    continue;
                zones.AddRange(t.WidgetZones.Where(n => n.PageCode == pageCode && t.LayoutIndexes[n.ZoneID] == layoutIndex));
            }
            return zones.OrderBy(n => n.DisplayOrder).ToList();
        }

        /// <summary>
        /// Null for an unknown zone.
        /// </summary>
        public static WidgetZone GetWidgetZone(int zoneID, bool isRealTime)
        {
            foreach (Theme t in GetThemes(isRealTime))
            {
                WidgetZone zone = t.WidgetZones.Find(n => n.ZoneID == zoneID);
                if (zone != null)
                    return zone;
            }
            return null;
        }

        private static List<Theme> GetThemes(bool isRealTime)
        {
            List<Theme> themes = CacheRepository.Get(CacheKey_Themes, isRealTime) as List<Theme>;
            if (themes == null)
            {
                themes = new List<Theme>();
                string themesPath = SPBConfig.MapPath("~/Themes");
                if (Directory.Exists(themesPath))
                {
                    foreach (string fileName in Directory.GetFiles(themesPath, "Theme.config", SearchOption.AllDirectories))
                        themes.Add(PopulateTheme(XElement.Load(fileName)));
                }
                CacheRepository.Add(CacheKey_Themes, themes, CachingExpirationTypes.RelativelyStatic);
            }
            return themes;
        }

        private static Theme PopulateTheme(XElement themeElement)
        {
            Theme theme = new Theme();
            theme.Name = (string)themeElement.Attribute("name");
            theme.PresentAreaID = (int)themeElement.Attribute("presentAreaID");
            theme.IsDefault = (bool?)themeElement.Attribute("isDefault") ?? false;

            foreach (XElement pageElement in themeElement.Elements("page"))
            {
                string pageCode = (string)pageElement.Attribute("code");
                theme.Layouts[pageCode] = (string)pageElement.Attribute("layout") ?? string.Empty;

                foreach (XElement zoneElement in pageElement.Elements("zone"))
                {
                    WidgetZone zone = new WidgetZone();
                    zone.ZoneID = (int)zoneElement.Attribute("id");
                    zone.Theme = theme.Name;
                    zone.PresentAreaID = theme.PresentAreaID;
                    zone.PageCode = pageCode;
                    zone.ColumnNumber = (int?)zoneElement.Attribute("columnNumber") ?? 1;
                    zone.DisplayOrder = (int?)zoneElement.Attribute("displayOrder") ?? 0;
                    zone.IsFrozen = (bool?)zoneElement.Attribute("isFrozen") ?? false;

                    theme.WidgetZones.Add(zone);
                    theme.LayoutIndexes[zone.ZoneID] = (int)zoneElement.Attribute("layoutIndex");
                }
            }
            return theme;
        }

        private static readonly string CacheKey_Themes = "Themes";
    }
}
