using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using InterceptorModel;
using LogFileControl;

namespace EventRecordModel
{
  /// <summary>
  /// RecordingControl manages the recording of events by standing up monitoring mechanisms
  /// that watch for build and command related events in the IDE.  The primary job of this
  /// component is to pass events to the Session singleton via EventLogConfiguration objects.  The
  /// events or EventLogConfiguration objects are typically created by the monitoring mechanisms itself.
  /// The logevent construction validates the item to see if it is within the scope of what should actually be
  /// recorded.  In general, each source here should inherit a common event interface that has key data
  /// like event name, timestamp, type of event, class of event and event number, etc.
  /// 
  /// This class is implemented as a singleton anchoring the collection of monitoring mechanisms and managing
  /// the objects that they interact with
  /// </summary>
  public class RecordingControl
  {
    /// <summary>
    /// Limits how many delayed BlazeStart retries ResumeRecording may launch before it gives up and
    /// resets the count.
    /// </summary>
    private const int maxBlazeStartAttempts = 10;
    private bool _RecordingActive;
    private EventMonitoringRegistry EventMonitorRegistryObj;
    private int resumeRecordingAttemptCounter;

    #region Constraints of the Scope of Recording
    object dteobj { get; set; }
    #endregion
    #region Constructors and Destructors
    public RecordingControl(object newdteobj)
    {
      this.dteobj = newdteobj;
      _RecordingActive = false;
   
      EventMonitorRegistryObj = new EventMonitoringRegistry();
    }
    static Log4NetWrapper RecordErrorLog4Net
    {
      get
      {
        Log4NetWrapper logger = new Log4NetWrapper();
        logger.SetupLog("Blaze");
        return logger;
      }
      set { }
    }

    #endregion
    public bool RecordingActive
    {
      get { return _RecordingActive; }
    }
    #region UI Notification
    /// <summary>
    /// Interface to front end requesting source objects loaded
    /// </summary>
    public event EventHandler NotifyWhenReadyToStartRecording;
    /// <summary>
    /// Send event to observers with event
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnNotifyWhenReadyToStartRecording(EventArgs e)
    {
      EventHandler handler = NotifyWhenReadyToStartRecording;
      if (handler != null)
      {
        handler(null, e);
      }
    }
    #endregion
    #region Setup the Recording Registry Collection
    /// <summary>
    /// This method loads the registry of listeners for recording
    /// This method may include a lot of moving parts and requires
    /// that interfaces are initialized to create objects of interest
    /// for recording
    /// </summary>
    public bool SetupRecorder()
    {
      bool _newRecordingInitializationSucceeded = false;

      if (EventMonitorRegistryObj != null)
      {
        _newRecordingInitializationSucceeded = EventMonitorRegistryObj.SetupEventMonitoringRegistry();
      }
      else
      {
        RecordErrorLog4Net.Error("Null object in EventMonitorRegistryObj after construction");
      }
      return _newRecordingInitializationSucceeded;
    }

    private void RegistryReadyToRecord(Object Sender, EventArgs e)
    {
      if (EventMonitorRegistryObj.countEventList() > 0)
      {
        OnNotifyWhenReadyToStartRecording(EventArgs.Empty);
      }
      else
      {
        RecordErrorLog4Net.Error("Failed to retrieve any events in registry.");
      }
    }
    #endregion
    #region Pause and Resume Recording
    /// <summary>
    /// Recording started log entry
    /// </summary>
    protected EventLogConfiguration RecordStartedLogEntry
    {
      get
      {
        EventLogConfiguration startEvent = new EventLogConfiguration();
        startEvent.Name = "Blaze.Session.Start";
        startEvent.TypeName = "Info";
        startEvent.Class1 = "NA";
        startEvent.ArtifactReference = "";

        return startEvent;
      }
    }
    /// <summary>
    /// Recording stopped log entry
    /// </summary>
    protected EventLogConfiguration RecordStopLogEntry
    {
      get
      {
        EventLogConfiguration stopEvent = new EventLogConfiguration();
        stopEvent.Name = "Blaze.Session.End";
        stopEvent.TypeName = "Info";
        stopEvent.Class1 = "NA";
        stopEvent.ArtifactReference = "";

        return stopEvent;
      }
    }
    /// <summary>
    /// Pause Recording
    /// </summary>
    public void PauseRecorder()
    {
      if (EventMonitorRegistryObj != null)
      {
        EventMonitorRegistryObj.DisengageMonitoringIDEEvents();
        _RecordingActive = false;
        RecordStopLogEntry.ToLog();
      }
    }
    /// <summary>
    /// Resume Recording
    /// </summary>
    public void ResumeRecording()
    {
      if ((dteobj != null) && (EventMonitorRegistryObj != null))
      {
        // Recording counts as active if at least one interceptor was attached.
        _RecordingActive = EventMonitorRegistryObj.EngageMonitoringIDEEvents(dteobj);
      }

      if (!_RecordingActive)
      {
        // Post-increment, so retry threads are started while the earlier count is 0 to 9, which is
        // ten retries. After that the count is reset, so a later failure starts a new cycle.
        if (resumeRecordingAttemptCounter++ < maxBlazeStartAttempts)
        {
          Thread retryInitiateBlazeStart = new Thread(new ParameterizedThreadStart(kickoffBlazeStartWithFailureRetry));
          // The delay is passed as text and parsed back into milliseconds by the retry thread.
          retryInitiateBlazeStart.Start("4000");
        }
        else
        {
          if (resumeRecordingAttemptCounter >= maxBlazeStartAttempts)
          {
            RecordErrorLog4Net.Error("Blaze startup giving up. No logs recording");
            resumeRecordingAttemptCounter = 0;
          }
        }
      }
      else
      {
        resumeRecordingAttemptCounter = 0;
        // Logged only after a successful engage; the start entry goes through LogBlazeStartInfo.
        BlazeSessionInfo blazeSessionInfo = new BlazeSessionInfo(new Microsoft.VisualStudio.Shell.ServiceProvider(dteobj as Microsoft.VisualStudio.OLE.Interop.IServiceProvider), RecordStartedLogEntry);
        blazeSessionInfo.LogBlazeStartInfo();
      }
    }
    /// <summary>
    /// Runs on its own thread. After the initial delay it makes up to five attempts, two seconds
    /// apart, to run the BlazeStart command, which presumably comes back into ResumeRecording.
    /// Exceptions other than the three caught types end the thread.
    /// </summary>
    private void kickoffBlazeStartWithFailureRetry(object delaymsstr)
    {
      const int attemptsMax = 5;
      int attempts = 0;
      bool success = false;

      if (delaymsstr != null)
      {
        Thread.Sleep(int.Parse(delaymsstr as string));
      }
      while ((success == false) && (attempts++ < attemptsMax))
      {
        try
        {
          (dteobj as EnvDTE.DTE).ExecuteCommand("Tools.BlazeStart", "");
          success = true;
        }
        catch (NullReferenceException)
        {
          RecordErrorLog4Net.Error("NRE Exception trying to initiate startup");
          Thread.Sleep(2000);
        }
        catch (InvalidComObjectException)
        {
          RecordErrorLog4Net.Error("COM Exception trying to initiate recording startup");
          Thread.Sleep(2000);
        }
        catch (COMException)
        {
          RecordErrorLog4Net.Error("COM Exception trying to initiate recording startup");
          Thread.Sleep(2000);
        }
      }
      if (!success)
      {
        RecordErrorLog4Net.Error("Multiple exceptions prevented triggering BlazeStart Command");
      }
    }
    #endregion
  }
}
