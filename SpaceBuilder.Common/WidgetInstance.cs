using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A widget placed by an owner in one zone of a page, carrying its own copy of the widget's
    /// XML (and so its own user preferences).
    /// </summary>
    [Serializable]
    public class WidgetInstance : Widget
    {
        public WidgetInstance(string widgetXml)
            : base(widgetXml)
        { }

        public int InstanceID { get; set; }
        public int ZoneID { get; set; }
        public int DisplayOrder { get; set; }
    }
}
