/*
 * Places, moves and removes widget instances in an owner's page zones, writing through the theme
 * data provider and keeping three kinds of cache entry in step: single instances by ID, an owner's
 * instance list per zone, and an owner's used-widget counts per page and theme. Zone lists are
 * edited in memory and stored back, while the used-widget counts (and, on a reset, the zone lists
 * and layout) are removed so the next read reloads them. On a miss, zone lists load only the
 * widgets whose application is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;

using SpaceBuilder.Common;
using SpaceBuilder.Client;
using SpaceBuilder.Caching;
using SpaceBuilder.BaseProvider;
using SpaceBuilder.ServiceProvider;
using SpaceBuilder.DataProviderFactory;

namespace SpaceBuilder.Common
{
	/// <summary>
	/// SpaceBuilder采用的Service层业务逻辑,是单例模式,没有状态在此类中定义
	/// </summary>
    public static class WidgetInstances
    {
		public static void CreateWidgetInstance(string widgetID, int ownerID, string theme, string pageCode)
		{
			//获取ZoneID
			string layout = Themes.GetOwnerLayout(ownerID, theme, pageCode, false);
			// -1 means no zone has been found yet; only a positive ID counts as found.
			int defaultZoneID = -1;
			// Scans layout indexes 1 to the length of the layout string and takes the first zone
			// that is not frozen; the inner break leaves only the zone loop, and the check below
			// ends the scan.
			for (int layoutIndex = 1; layoutIndex <= layout.Length; layoutIndex++)
			{
				IList<WidgetZone> zones = Themes.GetWidgetZones(theme, pageCode, layoutIndex, false);
				foreach (WidgetZone zone in zones)
				{
					if (!zone.IsFrozen)
					{
						defaultZoneID = zone.ZoneID;
						break;
					}
				}
				if (defaultZoneID > 0)
				{
					break;
				}
			}
				
			//根据widgetID获取相应信息,存储到WidgetInstance对象中.				
			if (defaultZoneID > 0)
			{
				// When no zone qualifies or the widget ID is unknown, nothing is stored and no
				// cache entry changes.
				Widget widget = Widgets.GetWidget(widgetID, true);
				if (widget != null)
				{
					// The instance is built from the widget's XML, given DisplayOrder 1 and put at
					// index 0 of the zone's cached list, ahead of the owner's other instances
					// there.
					WidgetInstance widgetInstance = new WidgetInstance(widget.WidgetXml);
					widgetInstance.WidgetID = widgetID;
					widgetInstance.ZoneID = defaultZoneID;
					widgetInstance.OwnerID = ownerID;
					widgetInstance.DisplayOrder = 1;

					// The zone's list is read before the insert, which it must not hold yet.
					List<WidgetInstance> wis = GetOwnerWidgetInstances(widgetInstance.OwnerID, widgetInstance.ZoneID, true);
					ThemeDataProvider.Instance().InsertWidgetInstance(widgetInstance);
					//WidgetInstance中的instanceID在insert后会自动从数据库得到,插入集合以后缓存
					wis.Insert(0, widgetInstance);
					CacheRepository.AddOrReplace(GetCache_WidgetInstances(widgetInstance.OwnerID, widgetInstance.ZoneID),
						wis, CachingExpirationTypes.UntilCollectionChanged);

					//Remove cached data
					CacheRepository.Remove(GetCacheKey_WidgetIDs(ownerID, pageCode, theme));
				}
			}
		}

        public static void UpdateWidgetInstance(WidgetInstance widgetInstance)
        {
			// The provider is updated first, then the single-instance entry is replaced; the
			// owner's zone list is left as it is.
			ThemeDataProvider.Instance().UpdateWidgetInstance(widgetInstance);

			//cached data
			CacheRepository.AddOrReplace(GetCache_WidgetInstance(widgetInstance.InstanceID), widgetInstance, CachingExpirationTypes.UntilDataUpdated);
        }

        public static void DeleteWidgetInstance(int instanceID)
        {
            // Unknown or deleted IDs do nothing; the loaded instance supplies the owner and zone
            // needed for the list and used-widget keys.
            WidgetInstance instanceDelete = GetWidgetInstance(instanceID, true);
			if (instanceDelete != null)
			{
				ThemeDataProvider.Instance().DeleteWidgetInstance(instanceID);
				CacheRepository.Remove(GetCache_WidgetInstance(instanceID));
				//cached data
				List<WidgetInstance> wis = GetOwnerWidgetInstances(instanceDelete.OwnerID, instanceDelete.ZoneID, true);
				//remove from cached data
				wis.RemoveAll(
					delegate(WidgetInstance n)
					{
						return n.InstanceID == instanceID;
					});
				CacheRepository.AddOrReplace(GetCache_WidgetInstances(instanceDelete.OwnerID, instanceDelete.ZoneID),
					wis, CachingExpirationTypes.UntilCollectionChanged);


				//Remove cached data
				WidgetZone widgetZone = Themes.GetWidgetZone(instanceDelete.ZoneID, true);
				CacheRepository.Remove(GetCacheKey_WidgetIDs(instanceDelete.OwnerID, widgetZone.PageCode, widgetZone.Theme));
			}
        }

		public static void InitializeUserWidgetInstance(int ownerID, string theme, string pageCode)
		{
			ThemeDataProvider.Instance().InitializeUserWidgetInstance(ownerID, theme, pageCode);
		}
		
		public static void RestoreDefaultSettings(int ownerID, string theme, string pageCode)
		{
			// After the provider restores defaults, every zone list for each layout index is
			// dropped rather than patched, along with the used-widget counts and the owner's
			// layout entry, so later reads reload them.
			ThemeDataProvider.Instance().RestoreDefaultWidgetInstanceSettings(ownerID, theme, pageCode);
			//Clear all related cache
			string layout = Themes.GetOwnerLayout(ownerID, theme, pageCode, true);
			for (int index = 1; index <= layout.Length; index++)
			{
				IList<WidgetZone> wzs = Themes.GetWidgetZones(theme, pageCode, index, true);
				foreach (WidgetZone n in wzs)
				{
					CacheRepository.Remove(GetCache_WidgetInstances(ownerID, n.ZoneID));
				}
			}

			//Remove cached data
			CacheRepository.Remove(GetCacheKey_WidgetIDs(ownerID, pageCode, theme));
			
			CacheRepository.Remove(GetCache_Layout(ownerID, theme, pageCode));
		}

        public static void MoveWidgetInstance(int instanceID, int toZoneID, int toBeforeInstanceID)
        {
            WidgetInstance instanceMove = GetWidgetInstance(instanceID,true);
			if (instanceMove != null)
			{
				//remove from original position
				List<WidgetInstance> wis = GetOwnerWidgetInstances(instanceMove.OwnerID, instanceMove.ZoneID, true);
				// The instance leaves its source zone list first, then its zone ID is changed and
				// its cached copy stored again, before it joins the target list.
				wis.RemoveAll(
					delegate(WidgetInstance n)
					{
                        return n.InstanceID == instanceID;
					});
				CacheRepository.AddOrReplace(GetCache_WidgetInstances(instanceMove.OwnerID, instanceMove.ZoneID),
					wis, CachingExpirationTypes.UntilCollectionChanged);

				instanceMove.ZoneID = toZoneID;
				CacheRepository.AddOrReplace(GetCache_WidgetInstance(instanceID), instanceMove, CachingExpirationTypes.UntilMinutesElapsed);

				wis = GetOwnerWidgetInstances(instanceMove.OwnerID, toZoneID, true);
				WidgetInstance toBeforeWidgetInstance = GetWidgetInstance(toBeforeInstanceID, true);
				// Index 0 is used when toBeforeInstanceID names no instance, so the moved one goes
				// first; otherwise it goes just before that instance, so [A, B, C] with B as the
				// target gives [A, X, B, C].
				int toBeforeWidgetInstanceIndex = 0;
				if (toBeforeWidgetInstance != null)
					toBeforeWidgetInstanceIndex = wis.FindIndex(
				        delegate(WidgetInstance n)
				        {
				            return n.InstanceID == toBeforeWidgetInstance.InstanceID;
				        });
				wis.Insert(toBeforeWidgetInstanceIndex, instanceMove);
				CacheRepository.AddOrReplace(GetCache_WidgetInstances(instanceMove.OwnerID, toZoneID),
					wis, CachingExpirationTypes.UntilCollectionChanged);

				// Stored last, so that the zone lists loaded above do not hold the move yet.
				ThemeDataProvider.Instance().MoveWidgetInstance(instanceID, toZoneID, toBeforeInstanceID);
			}
        }

		/// <summary>
		/// 根据ID从数据库或缓存中获得一个WidgetInstance
		/// </summary>
		/// <param name="instanceID">WidgetInstance ID</param>
		/// <returns>一个WidgetInstance对象,如果为null则表示不存在或已被删除</returns>
        public static WidgetInstance GetWidgetInstance(int instanceID, bool isRealTime)
        {
			string key = GetCache_WidgetInstance(instanceID);
			// isRealTime is passed through to the cache read; a miss loads from the provider and
			// caches the result with UntilMinutesElapsed.
			WidgetInstance wi = CacheRepository.Get(key, isRealTime) as WidgetInstance;
			if (wi == null)
			{
                wi = ThemeDataProvider.Instance().GetWidgetInstance(instanceID);
				CacheRepository.Add(key, wi, CachingExpirationTypes.UntilMinutesElapsed);
			}
            if (wi == null) return null;
            // An instance flagged as deleted in the database is reported as absent.
            return wi.IsDeletedInDataBase ? null : wi;
        }
		
		public static List<WidgetInstance> GetOwnerWidgetInstances(int ownerID, int zoneID, bool isRealTime)
		{
			string key = GetCache_WidgetInstances(ownerID, zoneID);
			List<WidgetInstance> wis = CacheRepository.Get(key, isRealTime) as List<WidgetInstance>;
			if (wis == null)
			{
				wis = ThemeDataProvider.Instance().GetOwnerWidgetInstances(ownerID, zoneID);
				//widget归属于某一application,为了application enabled/disalbed无需要程序只要检查application的状态即可
				wis = wis.Where(n => Applications.IsEnabled(n.ApplicationID)).ToList();
				CacheRepository.Add(key, wis, CachingExpirationTypes.UntilCollectionChanged);
			}
			return wis;
		}
		
		/// <summary>
		/// 查询当前用户 以已被使用的Widget信息,并以字典的形式返回.确保在结果集中一个只存在一个键
		/// 以一次查询语句实现
		/// </summary>
		/// <param name="ownerID">用户ID</param>
		/// <param name="pageCode">首页代码</param>
		/// <param name="theme">模板代码</param>
		/// <returns>一个由 应用ID(键) instance的数量(值)作为键值的Dictionary</returns>
		public static Dictionary<string, int> GetUsedWidgetIDs(int ownerID, string pageCode, string theme)
		{
			string key = GetCacheKey_WidgetIDs(ownerID, pageCode, theme);
			Dictionary<string, int> widgetInstanceCountList = CacheRepository.Get(key, true) as Dictionary<string, int>;
			if (widgetInstanceCountList == null)
			{
				widgetInstanceCountList = ThemeDataProvider.Instance().GetUsedWidgetIDs(ownerID, pageCode, theme);

				// An empty result is not cached, so an owner with no widgets here reaches the
				// provider on every call.
				if (widgetInstanceCountList.Count > 0)
					CacheRepository.Add(key, widgetInstanceCountList, CachingExpirationTypes.UntilCollectionChanged);
			}
			return widgetInstanceCountList;
		}
		
		private static string GetCacheKey_WidgetIDs(int ownerID, string pageCode, string theme)
		{
			// Removed by each create, delete and reset, so the counts are rebuilt on the next
			// GetUsedWidgetIDs call.
			return string.Format("WidgetIDs::OID:{0}-PC:{1}-T:{2}",ownerID, pageCode, theme);
		}


		internal static string GetCache_WidgetInstances(int ownerID, int zoneID)
		{
			return string.Format("WidgetInstances::OID:{0}-ZID:{1}", ownerID, zoneID);
		}

		private static string GetCache_WidgetInstance(int instanceID)
		{
			return string.Format("WidgetInstance:{0}", instanceID);
		}
		
		private static string GetCache_Layout(int ownerID, string theme, string pageCode)
		{
			// In this class only RestoreDefaultSettings uses this key, to drop the owner's cached
			// layout.
			return string.Format("Layout::OID:{0}-T:{1}-PC:{2}", ownerID, theme, pageCode);
		}		
    }
}
