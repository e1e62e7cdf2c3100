using SpaceBuilder.Tasks;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// فراخوانی رویه‌های پایگاه داده جهت اجرا در روز
    /// </summary>
    public class ExecutePerDay : TaskBase
    {
        /// <summary>
        /// The task configuration node is ignored; the call relies only on the database's daily
        /// routine.
        /// </summary>
        public override void ExecuteTask(XElement node)
        {
            ServiceDataProvider.Instance().ExecutePerDay();
        }
    }
}
