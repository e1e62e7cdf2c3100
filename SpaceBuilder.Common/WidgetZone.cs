/*
 * Serializable data holder for one widget zone: its ID, theme, present area, page code, column
 * number, display order and whether it is frozen.
 */
using System;

namespace SpaceBuilder.Common
{
    [Serializable]
    public class WidgetZone
    {
        private int zoneID;
        private string theme;
        private int presentAreaID;
        private string pageCode;
        private int columnNumber;
        /// <summary>
        /// False by default, so a new zone is not frozen until it is set.
        /// </summary>
        private bool isFrozen = false;
        private int displayOrder;

        public int ZoneID
        {
            get { return zoneID; }
            set { zoneID = value; }
        }

        public string Theme
        {
            get { return theme; }
            set { theme = value; }
        }

        public int PresentAreaID
        {
            get { return presentAreaID; }
            set { presentAreaID = value; }
        }

        public string PageCode
        {
            get { return pageCode; }
            set { pageCode = value; }
        }

        public int ColumnNumber
        {
            get { return columnNumber; }
            set { columnNumber = value; }
        }

        public bool IsFrozen
        {
            get { return isFrozen; }
            set { isFrozen = value; }
        }

        public int DisplayOrder
        {
            get { return displayOrder; }
            set { displayOrder = value; }
        }
    }
}
