using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base for the store of the widget instances that owners place in the zones of their pages.
    /// One instance is built from the "ThemeDataProvider" entry in SPBConfig providers.
    /// </summary>
    public abstract class ThemeDataProvider
    {
        public static readonly string ThemeDataProviderName = "ThemeDataProvider";
        private static ThemeDataProvider _defaultInstance = null;

        static ThemeDataProvider()
        {
            CreateDefaultThemeDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a ThemeDataProvider, because of the "as" cast.
        /// </summary>
        public static ThemeDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultThemeDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider themeProvider = config.Providers[ThemeDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(themeProvider) as ThemeDataProvider;
        }

        /// <summary>
        /// Stores a new instance and sets its InstanceID.
        /// </summary>
        public abstract void InsertWidgetInstance(WidgetInstance widgetInstance);
        public abstract void UpdateWidgetInstance(WidgetInstance widgetInstance);
        public abstract void DeleteWidgetInstance(int instanceID);

        /// <summary>
        /// Gives an owner the default widget instances of a theme's page.
        /// </summary>
        public abstract void InitializeUserWidgetInstance(int ownerID, string theme, string pageCode);

        /// <summary>
        /// Replaces an owner's widget instances on a theme's page with the defaults.
        /// </summary>
        public abstract void RestoreDefaultWidgetInstanceSettings(int ownerID, string theme, string pageCode);

        /// <summary>
        /// Moves the instance into zone toZoneID, before instance toBeforeInstanceID, or to the
        /// top of the zone when that instance does not exist.
        /// </summary>
        public abstract void MoveWidgetInstance(int instanceID, int toZoneID, int toBeforeInstanceID);

        /// <summary>
        /// Null for an unknown instance.
        /// </summary>
        public abstract WidgetInstance GetWidgetInstance(int instanceID);

        /// <summary>
        /// The owner's instances in one zone, in display order.
        /// </summary>
        public abstract List<WidgetInstance> GetOwnerWidgetInstances(int ownerID, int zoneID);

        /// <summary>
        /// For each widget the owner uses on a theme's page, its WidgetID and the number of its
        /// instances.
        /// </summary>
        public abstract Dictionary<string, int> GetUsedWidgetIDs(int ownerID, string pageCode, string theme);

        #region helper method

        /// <summary>
        /// The instance is built from its own copy of the widget's XML.
        /// </summary>
        protected static WidgetInstance PopulateWidgetInstanceFromIDataReader(IDataReader dr)
        {
            WidgetInstance widgetInstance = new WidgetInstance(Convert.ToString(dr["WidgetXml"]));
            widgetInstance.InstanceID = Convert.ToInt32(dr["InstanceID"]);
            widgetInstance.WidgetID = Convert.ToString(dr["WidgetID"]);
            widgetInstance.OwnerID = Convert.ToInt32(dr["OwnerID"]);
            widgetInstance.ZoneID = Convert.ToInt32(dr["ZoneID"]);
            widgetInstance.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            return widgetInstance;
        }

        #endregion
    }
}
