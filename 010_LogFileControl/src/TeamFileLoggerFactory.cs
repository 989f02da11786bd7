using System;
using System.IO;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;


namespace LogFileControl
{
    public static class TeamFileLoggerFactory
    {
        /// <summary>
        /// Event to subscribe to, to get a notice that the TeamLogger
        /// was started and which path it was started at.
        /// </summary>
        public static event EventHandler<TeamFileLoggerStartedEventArgs> TeamFileLoggerStarted;

        public static string LogDirectoryName
        {
            get { return "blazeLog"; }
        }

        /// <summary>
        /// Gets the team log directory path. Will be created if it doesn't already exist.
        /// </summary>
        /// <value>
        /// The log directory path.
        /// </value>
        public static string LogDirectoryPath
        {
            // The folder is created on first read and cached for the life of the process.
            get { return logDirectoryPath.Value; }
        }

        /// <summary>
        /// Gets the log file extension. Does NOT include the period.
        /// Currently "log"
        /// </summary>
        /// <value>
        /// The log file extension.
        /// </value>
        public static string LogFileExtension
        {
            get { return "log"; }
        }

        public static TeamFileLogger CreateTeamFileLogger(string loggerName, string logDirectoryPath)
        {
            string filePath = null;

            // A missing or nonexistent directory falls back to the profile folder instead of being
            // created.
            if (!string.IsNullOrEmpty(logDirectoryPath) && Directory.Exists(logDirectoryPath))
            {
                // ChangeExtension replaces any suffix after a dot, so "a.b" becomes "a.log".
                filePath = Path.Combine(logDirectoryPath, Path.ChangeExtension(loggerName, LogFileExtension));
            }
            else
            { // defaults to profile
                filePath = Path.Combine(TeamFileLoggerFactory.LogDirectoryPath, Path.ChangeExtension(loggerName, LogFileExtension));
            }

            // This is read before StartLog opens the file, so subscribers see the time of the
            // previous write.
            DateTime lastWriteTime = DateTime.UtcNow;   // set to current time if file not found
            
            if (File.Exists(filePath))
            {
                lastWriteTime = File.GetLastWriteTimeUtc(filePath);
            }

            TeamFileLogger logger = new TeamFileLogger();
            logger.SetupLog(loggerName);
            // Subscribers are notified only on success; the logger is returned either way.
            if (logger.StartLog(loggerName, filePath))
            {
                OnTeamFileLoggerStarted(new TeamFileLoggerStartedEventArgs(filePath,lastWriteTime));
            }


            return logger;
        }

        private static string InitializeLogDirectoryPath()
        {
            string localApplicationDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string teamLogDirectory = System.IO.Path.Combine(localApplicationDataPath, TeamFileLoggerFactory.LogDirectoryName);
            
            if (!System.IO.Directory.Exists(teamLogDirectory))
            {
                 // Any failure here is thrown from the Lazy factory, and the Lazy caches the
                 // exception for later reads.
                 System.IO.Directory.CreateDirectory(teamLogDirectory);
            }

            return teamLogDirectory;
        }

        #region Event publisher
        private static void OnTeamFileLoggerStarted(TeamFileLoggerStartedEventArgs e)
        {
            EventHandler<TeamFileLoggerStartedEventArgs> handler = TeamFileLoggerStarted;
            if (handler != null)
            {
                // The sender is the factory type, because the class is static and has no instance.
                handler(typeof(TeamFileLoggerFactory), e);
            }
        } 
        #endregion

        #region Private fields
        private static readonly Lazy<string> logDirectoryPath =
    new Lazy<string>(() => { return InitializeLogDirectoryPath();});
        #endregion
    }

    public class TeamFileLoggerStartedEventArgs : EventArgs
    {
        public TeamFileLoggerStartedEventArgs( string logFilePath, DateTime lastWriteTime)
        {
            this.logFilePath = logFilePath;
            this.lastWriteTime = lastWriteTime; 
        }

        private readonly string logFilePath;
        private readonly DateTime lastWriteTime;

        public string LogFilePath
        {
            get { return logFilePath; }
        }
        public DateTime LastWriteTime
        {
            get { return lastWriteTime; }
        }
    }
}
