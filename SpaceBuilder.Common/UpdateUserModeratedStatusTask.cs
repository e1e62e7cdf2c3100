/*
 * Task that ignores its configuration node and has ServiceDataProvider run the moderated-status
 * update for users.
 */
using SpaceBuilder.Tasks;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    public class UpdateUserModeratedStatusTask : TaskBase
    {
        public override void ExecuteTask(XElement node)
        {
            ServiceDataProvider.Instance().UpdateUserModeratedStatusTask();
        }
    }
}
