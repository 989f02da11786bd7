using System.IO;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Core;
using log4net;
using log4net.Layout;



namespace LogFileControl
{
    /// <summary>
    /// Logger for team event records, whose layout takes its fields from thread context properties.
    /// </summary>
    public class TeamFileLogger : Log4NetWrapper
    {
        /// <summary>
        /// Defines the name for the FileAppender;
        /// </summary>
        public static string FileAppenderName
        {
            get { return "TeamFileAppender"; }
        }

        public string LogFilePath { get; protected set; }

        /// <summary>
        /// An appender that will write to the file system.
        /// </summary>
        private IAppender appender;

        public void Info()
        {
            // The empty message is all that is needed, since the TeamFileLogEntry layout ignores
            // the message.
            Info(string.Empty);
        }

        public override void Info(string message)
        {
            // Calls log4net directly, so the calling-method prefix that the base class adds is
            // left out.
            this._myLogger.Info(message);
        }

        public override void SetupLog(string loggerName)
        {
            base.SetupLog(loggerName);
        }

        public override bool StartLog(string name, string filePath)
        {
            // A logger writes to one file: the appender of an earlier start over the same log4net
            // logger is closed and replaced, so no line is written twice. It is closed before the
            // new one opens the file, so only one of them writes the byte order mark.
            ((Logger)this._myLogger.Logger).RemoveAllAppenders();
            this.appender = CreateFileAppender(FileAppenderName, filePath);
            if (appender != null)
            {
                Logger hierarchyLogger = (Logger)this._myLogger.Logger;
                // The level is set to Info so that the check at the end returns true once an
                // appender is attached.
                hierarchyLogger.Level = Level.Info;
                hierarchyLogger.AddAppender(appender);
                hierarchyLogger.Repository.Configured = true;
                // Turning additivity off keeps these records out of the console output set up by
                // BasicConfigurator.
                hierarchyLogger.Additivity = false;
                
                LogFilePath = filePath;
    

            }
            // This reports whether Info is enabled, not whether an appender was attached.
            return _myLogger.IsInfoEnabled; 

        }

        public override void StopLog()
        {
            if (appender != null)
            {
                // A FileAppender is not a buffering appender, so this flush only runs if the
                // appender type changes.
                BufferingAppenderSkeleton buffering = appender as BufferingAppenderSkeleton;
                if (buffering != null)
                {
                    buffering.Flush();
                }
                // Detached as well as closed, so later records on the shared log4net logger do
                // not reach a closed appender.
                ((Logger)this._myLogger.Logger).RemoveAppender(appender);
                appender.Close();
            }

        }

        #region Private Methods
        /// <summary>
        /// Creates a new appender specific to the Team Log File documents.
        /// </summary>
        /// <param name="fileAppenderName">Name of the File appender.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>The TeamFileLoggerAppender.</returns>
        private static IAppender CreateFileAppender(string fileAppenderName, string filename)
        {
            FileAppender teamFileAppender = new FileAppender
            {
                Name = fileAppenderName,
                File = filename,
                AppendToFile = true,
                ImmediateFlush = true,
                LockingModel = new log4net.Appender.FileAppender.MinimalLock()
            };

            // The layout pattern has to match what TeamFileLogEntry writes into the thread context
            // properties.
            PatternLayout patternLayout = new PatternLayout { ConversionPattern = TeamFileLogEntry.PatternString };

            patternLayout.ActivateOptions();

            teamFileAppender.Layout = patternLayout;

            teamFileAppender.ActivateOptions();

            return teamFileAppender;
        }
        #endregion  // Private methods
    }  // end of TeamFileLogger
}
