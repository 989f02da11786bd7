namespace LogFileControl
{
    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;
    using System.IO;

    using LogFileControl.Properties;

    /// <summary>
    /// Writes BlazeFileLogEntry records to one file per StartLog call.
    /// </summary>
    public class BlazeFileLogger : Log4NetWrapper
    {
        private IAppender _appender;
        private const string BlazeFileAppender = "BlazeFileAppender";
        private string _logFileName;

        public override void SetupLog(string loggerName)
        {
            base.SetupLog(loggerName);
        }

        public override bool StartLog(string name, string filePath)
        {
            // A logger writes to one file: the appender of an earlier start over the same log4net
            // logger is closed and replaced, so no line is written twice. It is closed before the
            // new one opens the file, so only one of them writes the byte order mark.
            ((Logger)_myLogger.Logger).RemoveAllAppenders();
            this._appender = CreateFileAppender(BlazeFileAppender, filePath);
            if (_appender != null)
            {
                Logger hierarchyLogger = ((Logger)_myLogger.Logger);
                hierarchyLogger.Level = Level.Info;
                hierarchyLogger.AddAppender(_appender);
                hierarchyLogger.Repository.Configured = true;
                // Additivity is off so that these records do not also reach the root console
                // appender.
                hierarchyLogger.Additivity = false;

                _logFileName = filePath;
            }

            // This is true whenever Info is enabled on the logger, even if no appender was
            // attached.
            return _myLogger.IsInfoEnabled;
        }

        public override void StopLog()
        {
            if (_appender != null)
            {
                var bufferingAppender = _appender as BufferingAppenderSkeleton;
                if (bufferingAppender != null)
                {
                    bufferingAppender.Flush();
                }
                // Detached as well as closed, so later records on the shared log4net logger do
                // not reach a closed appender.
                ((Logger)_myLogger.Logger).RemoveAppender(_appender);
                _appender.Close();
            }
           
        }

        public string LogFileName => _logFileName;

        public override void Info(string message)
        {
            // Calls log4net directly so that no calling-method prefix is added to the record text.
            _myLogger.Info(message);
        }

    
        private IAppender CreateFileAppender(string name, string fileName)
        {
            var fileAppender = new FileAppender
            {
                Name = name,
                File = fileName,
                AppendToFile = true,
                ImmediateFlush = true,
                LockingModel = new log4net.Appender.FileAppender.MinimalLock()
            };

            // This must stay identical to BlazeFileLogEntry.EntryPatternLayout so that written
            // lines can be parsed back.
            PatternLayout patternLayout = new PatternLayout
            {
                ConversionPattern = "%property{TimeStamp},%property{blazeUUID},%property{EventName},%property{TypeName},%property{ArtifactReference},%property{Class1}%newline"
            };

            patternLayout.ActivateOptions();

            fileAppender.Layout = patternLayout;

            fileAppender.ActivateOptions();

            return fileAppender;
        }

    }  // end of BlazeFileLogger
}
