namespace Logger
{
    /// <summary>
    /// Logs the errors of the application being read, with its name and the error code,
    /// through the shared QBWebConnector.Logger.
    /// </summary>
    public class QBWCLogger
    {
        private static readonly QBWCLogger mInstance = new QBWCLogger();
        private string mAppName = "";

        /// <summary>
        /// Private constructor: use Instance.
        /// </summary>
        private QBWCLogger()
        {
        }

        /// <summary>
        /// The one shared instance.
        /// </summary>
        public static QBWCLogger Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Remembers the name of the application that the next errors are about.
        /// </summary>
        /// <param name="appName">Application name</param>
        public void setAppName(string appName)
        {
            mAppName = appName;
        }

        /// <summary>
        /// Logs an error with the application's name and the error code.
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="message">Error message</param>
        public void LogError(int code, string message)
        {
            QBWebConnector.Logger.getLogger().log("QBWCLogger.LogError()",
                "Application: " + mAppName + " Error code: " + code + " Message: " + message);
        }
    }
}
