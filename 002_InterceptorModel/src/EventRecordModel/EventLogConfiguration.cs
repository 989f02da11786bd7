/*
 * Concrete event that logs itself and attaches an interceptor chosen by its TypeName. ToLog stamps
 * the UTC time and hands the event to Session, which buffers it in EventLogCache. The cache later
 * calls WriteLog, which puts the fields into log4net thread context properties and writes an empty
 * Info message to Session.FileLog. EngageMonitoring and DisengageMonitoring create and dispose the
 * interceptor built by EngageInterceptorByType.
 */
using System;
using System.Xml.Serialization;
using LogFileControl;
using log4net;
using InterceptorModel;
using Microsoft.VisualStudio.Shell.Interop;

namespace EventRecordModel
{
  /// <summary>
  /// Log event and handle extended behaviors
  /// </summary>
  public class EventLogConfiguration : AbstractEvent
    {
    /// <summary>
    /// Used only by ToLogNoDate to join its fields.
    /// </summary>
    static char logSeparator = ',';

    /// <summary>
    /// Counts calls to ToLog and ToLogNoDate on this instance, and copies made by the copy
    /// constructor start again at zero.
    /// </summary>
    public int Counter { get; set; }

    public EventLogConfiguration()
    {
    }

    /// <summary>
    /// Used by EventLogCache to hold an event. Only five fields are copied, so EventID, Guid,
    /// Counter and Interceptor keep their defaults.
    /// </summary>
    public EventLogConfiguration(EventLogConfiguration subject)
    {
      Name = subject.Name;
      EventDate = subject.EventDate;
      TypeName = subject.TypeName;
      ArtifactReference = subject.ArtifactReference;
      Class1 = subject.Class1;
    }

    public void ToLog()
    {
      // The date is set before logging, so the cache window measures time between calls here.
      EventDate = DateTime.UtcNow;
      Counter += 1;
      Session.LogEvent(this);
    }
          
    /// <summary>
    /// The "u" format below does not convert to UTC, so the timestamp is correct only because ToLog
    /// sets EventDate from UtcNow.
    /// </summary>
    public void WriteLog()
    {
      // Log4net
      // New format
      // 2011-04-13 12:55:32 8AADB755DFCAA4A0DF4E5AB6C611C06C Blaze.Session.Start Info NA

      ThreadContext.Properties["TimeStamp"] = EventDate.ToString("u");

      // The message is empty, and the fields travel as thread context properties set on the same
      // thread just before it.
      ThreadContext.Properties["EventName"] = Name;
      ThreadContext.Properties["TypeName"] = TypeName;
      ThreadContext.Properties["ArtifactReference"] = ArtifactReference;
      ThreadContext.Properties["Class1"] = Class1;
      // Until Session creates a log file, nothing is written and no error is raised.
      if (Session.FileLog != null)
      {
        Session.FileLog.Info("");
      }
    }

    public void ToLogNoDate()
    {
      Counter += 1;
      // Writes at once, bypassing the cache and the timestamp, and unlike WriteLog it does not
      // check FileLog for null.
      Session.FileLog.Info(
        logSeparator + Name + logSeparator + TypeName + logSeparator + ArtifactReference);
    }

    public virtual void EngageMonitoring(IServiceProvider serviceProvider)
    {
      // The new result replaces Interceptor and may be null, so RegisterEvent runs only when an
      // interceptor was built.
      Interceptor = EngageInterceptorByType(serviceProvider);
      if (Interceptor != null)
      {
        Interceptor.RegisterEvent();
      }
    }

    /// <summary>
    /// DisengageMonitoring can get called over and over, so I try not to throw ErrorLog warnings here
    /// </summary>
    public virtual void DisengageMonitoring()
    {
      if (Interceptor != null)
      {
        Interceptor.Dispose();
      }
    }

    public AbstractInterceptor EngageInterceptorByType(IServiceProvider serviceProvider)
    {
      // The match is exact and case-sensitive. Immediate and Background both build a
      // CommandInterceptor, while Disabled and unknown names give null.
      switch (TypeName)
      {
        case "Disabled":
          return null;
        case "Immediate":
          return new CommandInterceptor(serviceProvider, this);
        case "Background":
          return new CommandInterceptor(serviceProvider, this);
        case "DebugRunMode":
          return new DebugRunEventInterceptor(serviceProvider, this);
        case "DebugBreakMode":
          return new DebugBreakEventInterceptor(serviceProvider, this);
        case "DebugDesignMode":
          return new DebugDesignEventInterceptor(serviceProvider, this);
        case "VisualStudioBackground":
          return new ActiveApplicationEventInterceptor(serviceProvider, this);
        case "BuildBegin":
          return new BuildBeginEventInterceptor(serviceProvider, this);
        case "BuildDone":
          return new BuildDoneEventInterceptor(serviceProvider, this);
        case "WindowView":
          return new WindowViewInterceptor(serviceProvider, this);
        default:
          if (EventLog4NetConfigurationErrorLog4Net != null)
          {
            EventLog4NetConfigurationErrorLog4Net.Info("Event TypeName does not match registration options " + Name + " " + TypeName);
          }
          return null;
      }
    }
    /// <summary>
    /// Builds and configures a new logger on every read, and the setter ignores its value.
    /// </summary>
    static Log4NetWrapper EventLog4NetConfigurationErrorLog4Net
    {
      get
      {
        Log4NetWrapper logger = new Log4NetWrapper();
        logger.SetupLog("Blaze");
        return logger;
      }
      set { }
    }
  }
}
