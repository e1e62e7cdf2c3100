using System.Xml.Linq;

namespace SpaceBuilder.Tasks
{
    /// <summary>
    /// A scheduled task. The scheduler runs each task that the configuration lists at its
    /// interval, passing the task's &lt;task&gt; element.
    /// </summary>
    public abstract class TaskBase
    {
        public abstract void ExecuteTask(XElement node);
    }
}
