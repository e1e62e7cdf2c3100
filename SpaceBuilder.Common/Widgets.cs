using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The widgets the site offers, read from the files ~/Themes/Widgets/*.xml; each file holds
    /// one &lt;module&gt; element in the form Widget reads and writes.
    /// </summary>
    public static class Widgets
    {
        /// <summary>
        /// Null for an unknown widget ID.
        /// </summary>
        public static Widget GetWidget(string widgetID, bool isRealTime)
        {
            Widget widget;
            GetWidgets(isRealTime).TryGetValue(widgetID, out widget);
            return widget;
        }

        /// <summary>
        /// All widgets keyed by WidgetID; with two files for one ID the last one read wins.
        /// </summary>
        private static Dictionary<string, Widget> GetWidgets(bool isRealTime)
        {
            Dictionary<string, Widget> widgets = CacheRepository.Get(CacheKey_Widgets, isRealTime) as Dictionary<string, Widget>;
            if (widgets == null)
            {
                widgets = new Dictionary<string, Widget>();
                string widgetsPath = SPBConfig.MapPath("~/Themes/Widgets");
                if (Directory.Exists(widgetsPath))
                {
                    foreach (string fileName in Directory.GetFiles(widgetsPath, "*.xml"))
                    {
                        Widget widget = new Widget(XElement.Load(fileName));
                        widgets[widget.WidgetID] = widget;
                    }
                }
                CacheRepository.Add(CacheKey_Widgets, widgets, CachingExpirationTypes.RelativelyStatic);
            }
            return widgets;
        }

        private static readonly string CacheKey_Widgets = "Widgets";
    }
}
