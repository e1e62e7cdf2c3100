using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Tasks
{
    /// <summary>
    /// Runs, each on its own timer, the tasks and counters that the site's configuration lists:
    /// &lt;tasks&gt;&lt;task name=".." type=".." seconds=".."/&gt;&lt;/tasks&gt; and
    /// &lt;counters&gt;&lt;counter name=".." type=".." seconds=".."/&gt;&lt;/counters&gt;.
    /// The first run comes one interval after Start. A run that is still going when the next is
    /// due makes that one skip; a run that throws is logged.
    /// </summary>
    public static class Scheduler
    {
        private class Job
        {
            public string Name;
            public Action Run;
            public Timer Timer;
            public int IsRunning;
        }

        private static List<Job> jobs = new List<Job>();
        private static readonly object lockObject = new object();

        /// <summary>
        /// Creates the listed tasks and counters and starts their timers. Does nothing while
        /// started.
        /// </summary>
        public static void Start()
        {
            lock (lockObject)
            {
                if (jobs.Count > 0)
                    return;

                XElement root = SPBConfig.Instance().XmlRootElement;

                XElement tasks = root.Element("tasks");
                if (tasks != null)
                {
                    foreach (XElement node in tasks.Elements("task"))
                    {
                        TaskBase task = (TaskBase)Activator.CreateInstance(Type.GetType(node.Attribute("type").Value, true));
                        AddJob(node, delegate { task.ExecuteTask(node); });
                    }
                }

                XElement counters = root.Element("counters");
                if (counters != null)
                {
                    foreach (XElement node in counters.Elements("counter"))
                    {
                        Counter counter = (Counter)Activator.CreateInstance(Type.GetType(node.Attribute("type").Value, true));
                        AddJob(node, delegate { counter.ExecQueue(); });
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timers; runs in progress finish.
        /// </summary>
        public static void Stop()
        {
            lock (lockObject)
            {
                foreach (Job job in jobs)
                    job.Timer.Dispose();
                jobs.Clear();
            }
        }

        private static void AddJob(XElement node, Action run)
        {
            Job job = new Job();
            job.Name = node.Attribute("name").Value;
            job.Run = run;
            TimeSpan interval = TimeSpan.FromSeconds(int.Parse(node.Attribute("seconds").Value));
            job.Timer = new Timer(Execute, job, interval, interval);
            jobs.Add(job);
        }

        private static void Execute(object state)
        {
            Job job = (Job)state;
            if (Interlocked.Exchange(ref job.IsRunning, 1) == 1)
                return;
            try
            {
                job.Run();
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().Error(string.Format("Scheduled job \"{0}\" failed.", job.Name), ex);
            }
            finally
            {
                Interlocked.Exchange(ref job.IsRunning, 0);
            }
        }
    }
}
