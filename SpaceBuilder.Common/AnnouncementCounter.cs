using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// تعدادشمار اطلاعیه‌ها
    /// </summary>
	public class AnnouncementCounter : Counter
	{
        /// <summary>
        /// اجرای افزایش تعدادشمار اطلاعیه‌ها
        /// </summary>
				public override int ExecQueue()
				{
						// افزایش تعدادشمار اطلاعیه‌ها
						Dictionary<int, int> increasableCounts = DequeueIncreaseCounts(IncreasableCountTypes.AnnouncementCount);
						// ذخیره تغییرات تعدادشمار اطلاعیه‌ها
						if (increasableCounts != null && increasableCounts.Count > 0)
								ServiceDataProvider.Instance().SaveAnnouncementCounterQueue(increasableCounts);

						// Returns how many entries were dequeued, or zero when the queue yields
						// null; an empty result is counted but never saved.
						return increasableCounts != null ? increasableCounts.Count : 0;
				}
		}
}
