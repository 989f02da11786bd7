/*
 * Builds BlazeFileLogger instances over a log directory, either as a new timestamped file for each
 * call or as one fixed file per logger name that later runs append to. Both paths go through
 * CreateLogger, which records the file's previous last-write time before starting the logger and
 * then raises BlazeFileLoggerCreatedEvent. The directory path is static state shared by all
 * callers. It defaults lazily to a "blazeLog" folder under the roaming application-data folder,
 * and setting it creates the folder.
 */
namespace LogFileControl
{
    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;
    using System;
    using System.IO;

    public static class BlazeFileLoggerFactory
    {
       /// <summary>
       /// Carries the file path and the file's UTC last-write time from before this logger started;
       /// the time is the creation moment when the file did not yet exist.
       /// </summary>
       public class BlazeFileLoggerCreatedEventArgs : EventArgs
        {
            private readonly string _logFilePath;
            private readonly DateTime _lastUpdatedDateTime;

            public BlazeFileLoggerCreatedEventArgs(string logFilePath, DateTime lastWriteTime)
            {
                _logFilePath = logFilePath;
                _lastUpdatedDateTime = lastWriteTime;
            }

            public string LogFilePath
            {
                get { return _logFilePath; }
            }

            public DateTime LastUpdatedDateTime
            {
                get { return _lastUpdatedDateTime; }
            }

        }


        /// <summary>
        /// Declared as a plain EventHandler, so handlers receive EventArgs and must cast to
        /// BlazeFileLoggerCreatedEventArgs; the sender is the factory's Type, not an instance.
        /// </summary>
        public static event EventHandler BlazeFileLoggerCreatedEvent;


        private static void OnBlazeFileLoggerCreatedEvent(BlazeFileLoggerCreatedEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // delegate, even if a handler is removed in between.
            EventHandler handler = BlazeFileLoggerCreatedEvent;
            if (handler != null)
            {
                handler(typeof(BlazeFileLoggerFactory), e);
            }
        }
        public const string DefaultBlazeLoggerName = "blazetemp";
        public const string BlazeLogFileNameExt = ".log";

        /// <summary>
        /// Set only by CreateBlazeFileLogger. When no directory is available it keeps its earlier
        /// value, which CreateLogger then uses.
        /// </summary>
        public static string blazeLogFileName {get; set;}

        private static string _logdirectorypath;

        public static string LogDirectoryPath // Log Folder PAth
        {
            get
            {
                // This also runs after a failed set has reset the field to null, so the next read
                // falls back to the default folder.
                if (_logdirectorypath == null)
                {
                    _logdirectorypath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "blazeLog");
                }
                return _logdirectorypath;
            }
            set
            {
                if (!Directory.Exists(value))
                {
                    // Only an IOException is handled. It resets the path to null and returns, so
                    // the getter supplies the default folder again.
                    try
                    {
                        Directory.CreateDirectory(value);
                    }
                    catch (IOException)
                    { 
                        // Log directory creation failed 
                        _logdirectorypath = null;
                        return;
                    }
                }

                 _logdirectorypath = value ;
            }
        }

        public static BlazeFileLogger CreateBlazeFileLogger(string loggerName = DefaultBlazeLoggerName)
        {
            string logDirectoryPath = BlazeFileLoggerFactory.LogDirectoryPath;

            if (logDirectoryPath != null)
            {
                // For example, the default name at 03:04:05 on 2 January 2020 gives "blazetemp
                // 2020-01-02 03.04.05.log"; dots replace colons, which Windows file names cannot
                // contain. Two calls within the same second get the same name and append to one
                // file.
                blazeLogFileName = Path.Combine(logDirectoryPath, loggerName + " "  + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + BlazeLogFileNameExt);
            }

            return CreateLogger(loggerName, blazeLogFileName);

        }

        /// <summary>
        /// The file name carries no time, as in "blazetemp.log", so every run appends to the same
        /// file. A non-empty directory replaces LogDirectoryPath for all later calls, including
        /// CreateBlazeFileLogger; a null or empty one keeps the current directory.
        /// </summary>
        public static BlazeFileLogger CreateStaticFileLogger(string suppliedDirPath, string loggerName = DefaultBlazeLoggerName) // static logger that is appended
        {
            string logFilePath = null;

            if (!string.IsNullOrEmpty(suppliedDirPath))
            {
                LogDirectoryPath = suppliedDirPath;
            }

            if (LogDirectoryPath != null) 
            {
                logFilePath = Path.Combine(LogDirectoryPath, loggerName + BlazeLogFileNameExt);
            }

            return CreateLogger(loggerName, logFilePath);

        }

        private static BlazeFileLogger CreateLogger(string loggerName, string logFilePath)
        {
            BlazeFileLogger logger = null;

            DateTime lastWriteTime = DateTime.UtcNow; // set to current time if file not found

            if (logFilePath != null)  // if log file path not null
            {
                // Read before StartLog, so the value describes the file as it was before this
                // logger wrote to it.
                if (File.Exists(logFilePath))
                {
                    lastWriteTime = File.GetLastWriteTimeUtc(logFilePath);
                }

                logger = new BlazeFileLogger();
                logger.SetupLog(loggerName);
                // The event fires only when StartLog reports Info enabled, but the logger is
                // returned either way; null comes back only when there is no file path.
                if (logger.StartLog(loggerName, logFilePath))
                {
                    BlazeFileLoggerFactory.OnBlazeFileLoggerCreatedEvent(
                        new BlazeFileLoggerFactory.BlazeFileLoggerCreatedEventArgs(logFilePath,lastWriteTime));
                }
            }

            return logger;
        }



     }
}
