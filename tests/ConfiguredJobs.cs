using System;
using System.Linq;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Tasks;

namespace SpaceBuilder.Tests
{
    /// <summary>
    /// Runs a task or counter of the site's configuration once, created from its entry as the
    /// scheduler creates it (the scheduler itself runs it only at its interval).
    /// </summary>
    public static class ConfiguredJobs
    {
        public static void Run(string name)
        {
            XElement node = SPBConfig.Instance().XmlRootElement.Elements("tasks").Concat(SPBConfig.Instance().XmlRootElement.Elements("counters"))
                .Elements().Single(e => (string)e.Attribute("name") == name);
            object job = Activator.CreateInstance(Type.GetType(node.Attribute("type").Value, true));
            if (job is TaskBase)
                ((TaskBase)job).ExecuteTask(node);
            else
                ((Counter)job).ExecQueue();
        }
    }
}
