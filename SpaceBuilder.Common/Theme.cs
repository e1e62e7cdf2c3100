using System;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A theme of one present area, as its Theme.config file declares it: the layout of each of
    /// its pages and the widget zones on them.
    /// </summary>
    [Serializable]
    public class Theme
    {
        public Theme()
        {
            Layouts = new Dictionary<string, string>();
            WidgetZones = new List<WidgetZone>();
            LayoutIndexes = new Dictionary<int, int>();
        }

        public string Name { get; set; }
        public int PresentAreaID { get; set; }

        /// <summary>
        /// The theme the area falls back to when a requested theme does not exist.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// The layout of each page, keyed by page code. One character per layout index.
        /// </summary>
        public Dictionary<string, string> Layouts { get; private set; }

        /// <summary>
        /// The zones of all the theme's pages.
        /// </summary>
        public List<WidgetZone> WidgetZones { get; private set; }

        /// <summary>
        /// The layout index (1-based) of each zone, keyed by ZoneID.
        /// </summary>
        public Dictionary<int, int> LayoutIndexes { get; private set; }
    }
}
