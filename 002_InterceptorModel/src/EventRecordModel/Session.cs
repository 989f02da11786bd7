using System;
using System.Collections.Generic;
using System.Linq;
using LogFileControl;

namespace EventRecordModel
{
  public static class Session
  {
    #region Log File Creation and List of Known Existing Logs
    /// <summary>
    /// Factory method on logfile to actually create a new log file
    /// </summary>
    /// <returns></returns>
    public static string CreateNewLogFile(bool mustTriggerFileCreatedEvent)
    {
      // The held events are flushed before StopLog, so they are written to the old log.
      if (FileLog != null)
      {
        LogCache.FlushCache();
        FileLog.StopLog();
      }

      string retFileCreatedName = null;
      // The new cache is created before the new logger exists, so anything logged in between is
      // held until the next flush.
      LogCache = new EventLogCache();

      FileLog = BlazeFileLoggerFactory.CreateBlazeFileLogger("blazetemp");
      if (FileLog != null)
      {
        retFileCreatedName = BlazeFileLoggerFactory.blazeLogFileName;
        // Resetting the counter here also covers rotations that LogEvent triggers.
        RepositoryReady = true;
        SessionGlobalLogCounter = 0;
        if (mustTriggerFileCreatedEvent)
        {
          OnSessionLogFileCreatedEvent(EventArgs.Empty);
        }
      }
      else
      {
        RepositoryReady = false;
      }
      return retFileCreatedName;
    }
    public static BlazeFileLogger FileLog { get; set; }
    #endregion
    #region Notification of Log File Creation
    /// <summary>
    /// Need to know when a new file is created to sync any forms windows
    /// </summary>
    public static event EventHandler SessionLogFileCreatedEvent;

    static void OnSessionLogFileCreatedEvent(EventArgs e)
    {
      EventHandler handler = SessionLogFileCreatedEvent;

      if (handler != null)
      {
        handler(typeof(Session), e);
      }
    }
    #endregion
    #region Logevent Implementation for Session from Singleton
    public static bool RepositoryReady = false;
    private static int SessionGlobalLogCounter = 0;
    private const int SessionLogLengthLimit = 200;
    /// <summary>
    /// Every 200 events a new file is started; for example the 200th, 400th and later events each
    /// trigger a rotation. Events still held in the cache at that moment are flushed during the
    /// switch.
    /// </summary>
    internal static void LogEvent(EventLogConfiguration eventToLog)
    {
      if (LogCache != null)
      {
        LogCache.LoadEvent(eventToLog);
      }

      // manage the size of the current log file by starting a new one every SessionLogLengthLimit events
      if (++SessionGlobalLogCounter % SessionLogLengthLimit == 0)
      {
        CreateNewLogFile(true);
      }
    }
    #endregion
    private static EventLogCache LogCache { get; set; }
  }
}
