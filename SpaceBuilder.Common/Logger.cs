/*
 * Appends timestamped error entries to one log file, creating its folder when needed; a static
 * lock shared by all instances keeps concurrent writes from interleaving.
 */
using System;
using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Writes the site's errors to App_Data/Logs/error.log under the site root.
    /// </summary>
    public class Logger
    {
        private static readonly object lockObject = new object();

        internal Logger()
        {
        }

        public void Error(string message, Exception exception)
        {
            string path = SPBConfig.MapPath("App_Data/Logs/error.log");
            lock (lockObject)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // An entry is the local time and message on one line, then the exception's text on
                // the next; a null exception leaves that line empty.
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}{3}{2}", DateTime.Now, message, Environment.NewLine, exception));
            }
        }
    }
}
