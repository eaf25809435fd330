using System;
using System.IO;

namespace QBWebConnector
{
    /// <summary>
    /// Writes timestamped lines to one plain-text log file, QWCLog.txt,
    /// in the folder that the program runs from.
    /// </summary>
    public class Logger
    {
        private static readonly Logger mInstance = new Logger();
        private readonly string mLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QWCLog.txt");

        /// <summary>
        /// Private constructor: use getLogger().
        /// </summary>
        private Logger()
        {
        }

        /// <summary>
        /// Gets the one shared logger.
        /// </summary>
        /// <returns>The shared logger</returns>
        public static Logger getLogger()
        {
            return mInstance;
        }

        /// <summary>
        /// Appends a timestamped line to the log file.
        /// </summary>
        /// <param name="message">Text to log</param>
        public void log(string message)
        {
            lock (this)
            {
                File.AppendAllText(mLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Appends a timestamped line, naming where it comes from, to the log file.
        /// </summary>
        /// <param name="source">Class and method that logs</param>
        /// <param name="message">Text to log</param>
        public void log(string source, string message)
        {
            log(source + ": " + message);
        }
    }
}
