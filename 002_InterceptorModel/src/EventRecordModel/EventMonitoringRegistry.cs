using System.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using EnvDTE;
using LogFileControl;

namespace EventRecordModel
{
  /// <summary>
  /// The EventMonitoringRegistry is the singleton collection of event monitoring
  /// mechanisms that are engaged by the recording control.  It is responsible for loading
  /// the underlying list of known events from an xml file in the Configuration folder
  /// next to the installed assembly.  This file is installed with the blaze installation
  /// and may receive updates between releases.
  /// </summary>
  public class EventMonitoringRegistry
    {
    /// <summary>
    /// Built from the command file and holds the interceptors attached by EngageMonitoring.
    /// </summary>
    List<EventLogConfiguration> IDEEventListenerRegistry;

    public EventMonitoringRegistry()
    {
      IDEEventListenerRegistry = new List<EventLogConfiguration>();
    }

    static Log4NetWrapper EventInterestErrorlog
    {
      get
      {
        Log4NetWrapper logger = new Log4NetWrapper();
        logger.SetupLog("Blaze");
        return logger;
      }
      set { }
    }
    #region RecordingControl - Events to monitor
    /// <summary>
    /// This method will take the collection of objects that represent commands and attempt to create interceptors
    /// for each.  If the dte is not accessible when this call is made, the creation of interceptors will fail.  As
    /// monitored commands are engaged, it will return true.  If no interceptors are created due to an error obtaining
    /// ServiceProvider from the passed reference, then it will return false
    /// </summary>
    /// <param name="dteobj"></param>
    /// <returns></returns>
    public bool EngageMonitoringIDEEvents(object dteobj)
    {
      // Stays false when dteobj is null, the service provider cannot be built, or every entry is
      // disabled or has an unknown type.
      bool anyInterceptorsCreated = false;
      if (dteobj != null)
      {
        IServiceProvider serviceProvider;
        try
        {
          // If dteobj does not implement the OLE IServiceProvider, the cast yields null and what
          // follows depends on the ServiceProvider constructor.
          serviceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(dteobj as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
        }
        catch (InvalidComObjectException)
        {
          EventInterestErrorlog.Error("Invalid COM object exception when registering events in EngageMonitoringIDEEvents");
          return anyInterceptorsCreated;
        }
        catch (InsufficientMemoryException)
        {
          EventInterestErrorlog.Error("Registering events ran out of memory");
          return anyInterceptorsCreated;
        }
        catch (COMException)
        {
          EventInterestErrorlog.Error("New events not registered due to COM exception");
          return anyInterceptorsCreated;
        }

        if (serviceProvider != null && IDEEventListenerRegistry != null && IDEEventListenerRegistry.Count() > 0)
        {
          foreach (EventLogConfiguration registeredCommand in IDEEventListenerRegistry)
          {
            if (registeredCommand != null)
            {
              // EngageMonitoring replaces this entry's Interceptor without disposing the previous
              // one, so calling this again without disengaging first leaves the earlier
              // interceptor registered.
              registeredCommand.EngageMonitoring(serviceProvider);
              if (registeredCommand.Interceptor != null)
              {
                anyInterceptorsCreated = true;
              }
            }
          }
        }
      }
      return anyInterceptorsCreated;
    }
    /// <summary>
    /// Disengage all event monitoring interceptors and remove from memory
    /// </summary>
    public void DisengageMonitoringIDEEvents()
    {
      // Disposes interceptors but keeps the entries and their Interceptor references, so the list
      // can be engaged again.
      foreach (EventLogConfiguration registeredCommand in IDEEventListenerRegistry)
      {
        registeredCommand.DisengageMonitoring();
      }
    }
    /// <summary>
    /// Load event list to Blaze object in memory from stored file
    /// </summary>
    /// <returns></returns>
    public bool SetupEventMonitoringRegistry()
    {
      // Appends rather than replaces, so calling this twice duplicates every entry.
      IDEEventListenerRegistry.AddRange(LoadIDEEventListenerRegistry());
      return (IDEEventListenerRegistry.Count() > 0);
    }
    /// <summary>
    /// Read events from externa file to return a list in memory
    /// </summary>
    /// <returns></returns>
    private List<EventLogConfiguration> LoadIDEEventListenerRegistry()
    {
      List<EventLogConfiguration> retEvents;
      retEvents = LoadCommandFileToEventList();
      // Null comes only from the out-of-memory path; a missing or malformed file yields an empty
      // list instead.
      if (retEvents == null)
      {
        EventInterestErrorlog.Info("Event List failed to import from file");
        retEvents = new List<EventLogConfiguration>();
      }
      if (retEvents == null || retEvents.Count() == 0)
      {
        EventInterestErrorlog.Error("Event load failed after processing");
      }
      return retEvents;
    }
    /// <summary>
    /// load events from xml properties file resource into memory and return as a list
    /// </summary>
    /// <returns></returns>
    public List<EventLogConfiguration> LoadCommandFileToEventList()
    {
      StreamReader commandFileReader;
      List<EventLogConfiguration> retEvents;

      try
      {
        retEvents = new List<EventLogConfiguration>();
      }
      catch (OutOfMemoryException)
      {
        EventInterestErrorlog.Error("Out of memory creating event list");
        return null;
      }

      XDocument xdoc;
      try
      {
        // Reads Configuration\CommandGUIDs.xml next to the executing assembly, not the current
        // directory.
        commandFileReader = new StreamReader(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Configuration", "CommandGUIDs.xml"));
      }
      catch (System.SystemException e)
      {
        EventInterestErrorlog.Error("Error opening event resource file" + e.ToString());
        return retEvents;
      }
      try
      {
        xdoc = XDocument.Load(commandFileReader);
      }
      catch (XmlException)
      {
        // A malformed file yields an empty list; the reader is disposed here as at the end of the
        // method.
        commandFileReader.Dispose();
        return retEvents;
      }
      IEnumerable<EventLogConfiguration> seqCommandsToWatchFor = null;
      try
      {
        // The query is run here by ToList, so this catch sees its errors: a missing child element
        // throws NullReferenceException and a bad ID makes int.Parse throw FormatException.
        seqCommandsToWatchFor =
            (from row in xdoc.Descendants("ItemRow")
            where row.Element("Guid").Value != "(null)"
            select new EventLogConfiguration()
            {
              Name = row.Element("Name").Value,
              EventID = int.Parse(row.Element("ID").Value),
              Guid = row.Element("Guid").Value,
              Class1 = row.Element("Class1").Value,
              TypeName = row.Element("TypeID").Value
            }).ToList();
      }
      catch (SystemException e)
      {
        // A bad row makes the whole file count as malformed, as with malformed XML.
        EventInterestErrorlog.Error("Bad row observed within xdoc query" + e.ToString());
        commandFileReader.Dispose();
        return retEvents;
      }
      // Entries with an empty Name are dropped here.
      retEvents =
          (from item in seqCommandsToWatchFor
           where item.Name != null && item.Name != ""
           select item).ToList();
      if (commandFileReader != null)
      {
        commandFileReader.Dispose();
      }
      return (retEvents);
    }
    public int countEventList()
    {
      return IDEEventListenerRegistry.Count();
    }
    /// <summary>
    /// Load to List in memory all the command objects known to the IDE
    /// </summary>
    /// <param name="dteobj"></param>
    /// <param name="eventList"></param>
    /// <returns></returns>
    public List<EventLogConfiguration> QueryForVisualStudioEvents(object dteobj, List<EventLogConfiguration> eventList)
    {
      IEnumerable<EventLogConfiguration> newIDEEvents;
      List<EventLogConfiguration> addlist = new List<EventLogConfiguration>();
      int studioEvents = 0;
      try
      {
        // Yields commands that are not already in eventList by name, each typed Immediate.
        newIDEEvents = QueryCommandsAsEvents(dteobj as DTE);

        if (newIDEEvents != null)
        {
          foreach (EventLogConfiguration newEvent in newIDEEvents)
          {
            // The name lookup scans eventList once per command, so the cost grows with both list
            // sizes.
            if (!string.IsNullOrEmpty(newEvent.Name) && newEvent.Name != "(null)" && eventList.Where(Event => Event.Name == newEvent.Name).FirstOrDefault() == null)
            {
              addlist.Add(newEvent);
              studioEvents++;
            }
          }
        }
      }
      catch (InsufficientMemoryException)
      {

      }
      catch (ArgumentNullException)
      {
        EventInterestErrorlog.Error("New events not loaded due to null argument exception");
      }
      catch (InvalidComObjectException)
      {
        // continue as best effort possible
        EventInterestErrorlog.Error("New events not loaded due to COM exception");
      }
      catch (COMException)
      {
        EventInterestErrorlog.Error("New events not loaded due to COM exception");
      }

      return addlist;
    }
    /// <summary>
    /// Create in memory the editable file of events to put under configuration control
    /// </summary>
    /// <param name="eventList"></param>
    public void saveEventInterestTable(List<EventLogConfiguration> eventList)
    {
      XDocument doc =
        new XDocument(new XDeclaration("1.0", "UTF-8", null));

      XElement table = new XElement("CommandGUIDs");
      foreach (EventLogConfiguration item in eventList)
      {
        table.Add(item.ToXElement());
      }
      doc.Add(table);
      // A relative path, so the file lands in the process's current working directory.
      doc.Save("new_commandguids.xml");
    }
    /// <summary>
    ///  What is the scope of the DTE object
    /// </summary>
    /// <param name="dteobj"></param>
    /// <returns></returns>
    public IEnumerable<EventLogConfiguration> QueryCommandsAsEvents(DTE dteobj)
    {
      List<EventLogConfiguration> retList = new List<EventLogConfiguration>();
      if (dteobj != null)
      {
        try
        {
          foreach (EnvDTE.Command command in dteobj.Commands)
          {
            EventLogConfiguration commandEvent = new EventLogConfiguration();
            commandEvent.Name = command.Name;
            commandEvent.Guid = command.Guid.ToString();
            commandEvent.EventID = command.ID;
            commandEvent.TypeName = "Immediate";
            retList.Add(commandEvent);
          }
        }
        catch (InvalidComObjectException)
        {
          // A COM failure part way through discards the commands collected so far.
          return null;
        }
      }
      return retList;
    }

    #endregion

    #region UI Considerations - Not yet implemented, but have code to enable this functionality
    public event EventHandler NotifyWhenInventoryReady;
    protected virtual void OnNotifyWhenInventoryReady(EventArgs e)
    {
      EventHandler handler = NotifyWhenInventoryReady;
      if (handler != null)
      {
        // Raised with a null sender.
        handler(null, e);
      }
    }
    BackgroundWorker runQueryWorker;

    /// <summary>
    /// Loads the list on a worker thread. The completed handler appends the results, and may run on
    /// the UI thread when a synchronization context is present.
    /// </summary>
    public void LoadIDEEventRegistryInBackground(object dteobj)
    {
      runQueryWorker = new BackgroundWorker();
      runQueryWorker.DoWork += new DoWorkEventHandler(LoadEventMonitorRegistry_DoWork);
      runQueryWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadEventMonitorRegistry_RunWorkerCompleted);

      try
      {
        if (dteobj != null)
        {
          runQueryWorker.RunWorkerAsync(dteobj);
        }
        else
        {
          EventInterestErrorlog.Error("Logfilename was null when trying to query");
        }
      }
      catch (SystemException e)
      {
        EventInterestErrorlog.Error("Problem with loading events" + e.ToString());
      }
    }
    /// <summary>
    /// Load monitoring events from file
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LoadEventMonitorRegistry_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        // Any exception is turned into a null Result, so RunWorkerCompleted never has to handle an
        // error.
        e.Result = LoadIDEEventListenerRegistry();
      }
      catch
      {
        e.Result = null;
        EventInterestErrorlog.Error("Error initializing event files");
      }

    }
    /// <summary>
    /// Event registry load complete
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LoadEventMonitorRegistry_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Result != null)
      {
        try
        {
          IDEEventListenerRegistry.AddRange((List<EventLogConfiguration>)e.Result);

          OnNotifyWhenInventoryReady(EventArgs.Empty);
        }
        catch (InsufficientMemoryException)
        {
          EventInterestErrorlog.Error("Out of memory loading database query results");
        }
      }
    }
    #endregion
  }
}
