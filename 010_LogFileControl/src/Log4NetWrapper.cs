/*
 * Thin wrapper over a named log4net logger. The static constructor applies BasicConfigurator, and
 * an XML configuration can optionally be loaded and watched. The expected order of calls is
 * SetupLog to pick the named logger, then StartLog to attach one file appender, then the level
 * methods, then StopLog to close and detach. The level methods do nothing before SetupLog, because
 * each one checks _myLogger. Every message is prefixed with the calling type and method, found two
 * stack frames up. Subclasses override StartLog, StopLog and Info to use their own appenders and
 * layouts.
 */
using System;

using System.IO;
using System.Reflection;

using log4net;
using log4net.Config;
using log4net.Layout;
using log4net.Appender;
using log4net.Repository.Hierarchy;

using System.Diagnostics;


namespace LogFileControl 
{
    public class Log4NetWrapper
    {

        static Log4NetWrapper()
        {
            // Runs once, before the first use of this type or any subclass. BasicConfigurator puts
            // a console appender on the root logger, which loggers stop reaching once StartLog
            // turns Additivity off.
            ConfigureLog4Net();
        }

        protected log4net.ILog _myLogger;

        // path of the log file the logger was last started with
        public static string LogFilePath;

        private static void ConfigureLog4Net()
        {
            log4net.Config.BasicConfigurator.Configure();
        }

        /// <summary>
        /// Returns true only when the file exists and configuring produced no messages. A missing
        /// file gives false without any attempt, and an IOException is swallowed and also gives
        /// false.
        /// </summary>
        public static bool ConfigureLog4Net(string filePathToConfigurationFile)
        {
            bool configResult = false ;

            try
            {
                if (File.Exists(filePathToConfigurationFile))
                {
                    // ConfigureAndWatch reloads the file whenever it changes; its result holds the
                    // configuration's warnings and errors, so an empty one counts as success.
                    configResult =  XmlConfigurator.ConfigureAndWatch(new FileInfo(filePathToConfigurationFile)).Count == 0;
                }
             }
            catch (IOException)
            {
                // File open or config error
            }
        
            return configResult;
        }

        /// setup 
        public virtual void SetupLog(string loggerName)
        {
            // A null name leaves _myLogger as it was, which may be null or an earlier logger.
            if (loggerName != null)
            {
                // LogManager hands back the same logger for the same name, so two wrappers built
                // with one name share appenders and level, and StartLog on one replaces the
                // other's appender.
                _myLogger = log4net.LogManager.GetLogger(loggerName);
            }
        }

        public virtual bool StartLog(string name, string filePath)
        {
            if (filePath != null)
            {
                var fileAppender = CreateFileAppender(name, filePath);
                if (fileAppender != null && _myLogger != null)
                {
                    Logger hierarchyLogger = (Logger)_myLogger.Logger;
                    // The appenders of an earlier start are closed and replaced, so no record is
                    // written twice.
                    hierarchyLogger.RemoveAllAppenders();
                    hierarchyLogger.AddAppender(fileAppender);
                    hierarchyLogger.Repository.Configured = true;
                    hierarchyLogger.Additivity = false;
                    // A static field, shared by every wrapper instance, so the last successful
                    // StartLog sets it and any failed one clears it.
                    LogFilePath = filePath; // save the path to use for other file logging 

                }
                else
                {
                    LogFilePath = null;
                    return false;
                }
            }

            else  // file path is null
            {
                LogFilePath = null;
                return false ;
            }

            // Configured was just set to true, so a successful start returns true.
            return _myLogger.Logger.Repository.Configured;
        }

        public virtual void StopLog()
        {
            // StopLog leaves the static LogFilePath unchanged.
            if (_myLogger != null && _myLogger.Logger != null)
            {
                // Only this logger's own appenders are closed; other loggers keep writing.
                foreach (log4net.Appender.IAppender appender in ((Logger)_myLogger.Logger).Appenders)
                {
                    appender.Close();
                }
                // The closed appenders are detached too, so later records do not reach them.
                ((Logger)_myLogger.Logger).RemoveAllAppenders();
            }
        }

        public virtual void Debug(String message)
        {
            if (_myLogger != null && _myLogger.IsDebugEnabled)
            {
                _myLogger.Debug(AddCallingHierarchy(message));
            }
        }

        public virtual void Debug(string message, Exception ex)
        {
            if (_myLogger != null && _myLogger.IsDebugEnabled)
            {
                // The exception text is appended with no separator; ex must not be null, since
                // ToString is called on it.
                message += ex.ToString();
                _myLogger.Debug(AddCallingHierarchy(message));
            }
        }

        public virtual void Error(string message)
        {
            if (_myLogger != null && _myLogger.IsErrorEnabled)
            {
                _myLogger.Error(AddCallingHierarchy(message));
            }
        }

        public virtual void Error(string message, Exception ex)
        {
            if (_myLogger != null && _myLogger.IsErrorEnabled)
            {
                message += ex.ToString();
                _myLogger.Error(AddCallingHierarchy(message));
            }
        }

        public virtual void Info(string message)
        {
            if (_myLogger != null && _myLogger.IsInfoEnabled)
            {
                _myLogger.Info(AddCallingHierarchy(message));
            }
        }

        public virtual void Info(string message, Exception ex)
        {
            if (_myLogger != null && _myLogger.IsInfoEnabled)
            {
                message += ex.ToString();
                _myLogger.Info(AddCallingHierarchy(message));
            }
        }

        public virtual void Warn(string message)
        {
            if (_myLogger != null && _myLogger.IsWarnEnabled)
            {
                _myLogger.Warn(AddCallingHierarchy(message));
            }
        }

        public virtual void Warn(string message, Exception ex)
        {
            if (_myLogger != null && _myLogger.IsWarnEnabled)
            {
                message += ex.ToString();
                _myLogger.Warn(AddCallingHierarchy(message));
            }
        }

        public virtual void Fatal(string message)
        {
            if (_myLogger != null && _myLogger.IsFatalEnabled)
            {
                _myLogger.Fatal(AddCallingHierarchy(message));
            }
        }

        public virtual void Fatal(string message, Exception ex)
        {
            if (_myLogger != null && _myLogger.IsFatalEnabled)
            {
                message += ex.ToString();
                _myLogger.Fatal(AddCallingHierarchy(message));
            }
        }

        private string AddCallingHierarchy(string message)
        {
            // Frame 0 is this method, frame 1 is the level method such as Info, and frame 2 is its
            // caller. For example, Ns.Foo.Bar calling Info("x") writes "[Ns.Foo.Bar] x". An
            // override that calls the base method becomes frame 2 itself.
            StackFrame frame = new StackFrame(2);
            MethodBase method = frame.GetMethod();
            Type type = method.DeclaringType;
            string methodName = method.Name;
            if ((type != null) && (methodName != null))
            {
                message = "[" + type.ToString() + "." + methodName + "] " + message;
            }
            return message;
        }

        /// <summary>
        /// Creates a new appender specific to the blaze copy document
        /// </summary>
        private IAppender CreateFileAppender(string name, string fileName)
        {
            // AppendToFile keeps the earlier content of the file. MinimalLock holds the file only
            // while writing, so other writers can reach it between records.
            FileAppender fileAppender = new FileAppender
            {
                Name = name,
                File = fileName,
                AppendToFile = true,
                ImmediateFlush = true,
                LockingModel = new log4net.Appender.FileAppender.MinimalLock()

            };

            PatternLayout patternLayout = new PatternLayout();

            // This produces lines such as "2020-01-02 03:04:05,678 INFO  name [Type.Method] text";
            // %-5level pads the level to five characters.
            patternLayout.ConversionPattern = "%date %-5level %logger %message%newline";
            patternLayout.ActivateOptions();

            fileAppender.Layout = patternLayout;

            // ActivateOptions must come after every property is set, because it applies them and
            // prepares the file.
            fileAppender.ActivateOptions();

            return fileAppender;

        }

    }
}
