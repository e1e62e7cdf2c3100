/*
 * Scheduled task that has the service data provider delete delayed recommended items, ignoring its
 * configuration node.
 */
using System.Xml.Linq;
using SpaceBuilder.Tasks;

namespace SpaceBuilder.Common
{
    public class DeleteDelayedRecommendedItemsTask :TaskBase
    {
        public override void ExecuteTask(XElement node)
        {
            ServiceDataProvider.Instance().DeleteDelayedRecommendedItems();
        }
    }
}
