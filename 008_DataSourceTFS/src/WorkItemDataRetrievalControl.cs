using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using BlazeDataInterface;
using LogFileControl;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Shell;
using EnvDTE;
using System.Runtime.InteropServices;
using EnvDTE80;
using blazeDBInterface;

namespace DataSourceTFS
{
    /// <summary>
    /// Control to retrieve points from TFS work item queries
    /// </summary>
    public class WorkItemDataRetrievalControl : IDataRetrievalControlService
    {
        private bool _dataCollectionIsActive;
        private WorkItemQuerySpecConnector _workItemQuerySpecConnection;
        private BlazeFileLogger _workItemDataLog;
        /// <summary>
        /// Each access builds and sets up a new logger; the setter discards its value.
        /// </summary>
        private static Log4NetWrapper PointsRetrieverErrorLog
        {
            get
            {
                var log = new Log4NetWrapper();
                log.SetupLog("Blaze");
                return log;
            }
            set {}
        }
        
        private readonly string dbConnectionString;
        private string _logDirectoryPath;
        private string _tfsProjectName;
        private SolutionEvents _solutionEvents;       
        
        public WorkItemDataRetrievalControl()
        {
            DataCollectionIsActive = false;           
        }
        
        public WorkItemDataRetrievalControl(string dbConnectionString)
            : this()
        {
            this.dbConnectionString = dbConnectionString;
        }

        public bool DataCollectionIsActive
        {
            get { return _dataCollectionIsActive; }
            private set
            {
                // The change event fires only on a real transition, so setting the same value
                // twice raises it once.
                if (value != _dataCollectionIsActive)
                {
                    _dataCollectionIsActive = value;
                    OnDataCollectionActiveStatusChangedEvent(EventArgs.Empty);
                }
            }
        }         
       
        public event EventHandler DataCollectionActiveStatusChanged;       
  
        protected virtual void OnDataCollectionActiveStatusChangedEvent(EventArgs e)
        {
            var handler = DataCollectionActiveStatusChanged;
            if (handler != null) handler(this, e);
        }
        
        public bool SetupDataCollection(string logDirectoryPath)
        {
            // Setup leaves collection inactive; it becomes active only once a TFS project is
            // resolved for the open solution.
            _logDirectoryPath = logDirectoryPath;
            DataCollectionIsActive = false;
            _workItemQuerySpecConnection = WorkItemQuerySpecConnector.Instance;
            // The connector is a shared instance, so this initialization also affects other users
            // of it.
            if (_workItemQuerySpecConnection.Initialize(dbConnectionString) == false)
            {
                PointsRetrieverErrorLog.Error("Failure initializing work item query specification.");
                return false;
            }
            return true;
        }

        private void SetTFSProjectforOpenSolution()
        {
            var dte2 = getDte2();
            if (dte2 != null)
            {
                var soln = dte2.Solution;
                if (soln != null)
                {
                    var fileName = soln.FullName;
                    if ((string.IsNullOrEmpty(fileName) == false))
                    {
                        _tfsProjectName = GetProjectNameForTFSWorkspace(fileName);
                    }
                }
            }
            // Active exactly when a project name was found; a failed lookup for a new solution
            // does not clear an earlier name.
            DataCollectionIsActive = !string.IsNullOrEmpty(_tfsProjectName);
        }

        /// <summary>
        /// Follows the solutions the IDE opens, takes the project of one already open, and starts
        /// the log. Returns the log file path, or null while the solution has no TFS project.
        /// </summary>
        public string StartDataCollection(ref DTE2 applicationObject)
        {
            if (applicationObject != null && _solutionEvents == null)
            {
                _solutionEvents = applicationObject.Events.SolutionEvents;
                _solutionEvents.Opened += SetTFSProjectforOpenSolution;
            }
            SetTFSProjectforOpenSolution();
            return StartLogging(_tfsProjectName, _logDirectoryPath);
        }

        /// <summary>
        /// Creates logger and start it with header lines
        /// </summary>
        /// <param name="tfsProjectName"></param>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public string StartLogging(string tfsProjectName, string directoryPath)
        {
            string resultFileName = null;
            if (string.IsNullOrEmpty(tfsProjectName) == false)
            {
                var logName = "TFS_" + tfsProjectName;
                _workItemDataLog = BlazeFileLoggerFactory.CreateStaticFileLogger(directoryPath, logName);
                if (_workItemDataLog != null)
                {
                    resultFileName = _workItemDataLog.LogFileName;
                }
            }
            return resultFileName;
        }       
        
        /// <summary>
        /// Queries work items in the current project and places info into .blz file
        /// </summary>
        /// <returns></returns>
        public string DoQueryToGenerateLog()
        {            
            // Only active after a TFS project was resolved for the open solution; otherwise no log
            // file is created.
            if (DataCollectionIsActive == false)
            {
                return null;
            }
            
            // A new logger is created on every call, so the floor date is read from whatever file
            // that logger names.
            var logFileName = StartLogging(_tfsProjectName, _logDirectoryPath);
            if (logFileName == null)
            {
                return null;
            }
            DoQueryToGenerateLogFromTfsProject(_tfsProjectName);
            return logFileName;
        }

        public Tuple<int, DateTime> DoQueryToGenerateLogFromTfsProject(string projectName)
        {
            // returns the number of work items included in the log, and date of latest (could be empty to indicate not collected
            // changed for defect 217 to store date of latest work item found
            Tuple<int, DateTime> result = null;
            if ((projectName != null) && (_workItemQuerySpecConnection != null) && (_workItemDataLog != null))
            {
                // The newest event date already in the log is the floor for this run; only work
                // items changed after it are written, so repeated runs do not duplicate entries.
                var logStartDateTime = getDateOfLastWorkItemInLog(_workItemDataLog.LogFileName);                
                var logRecordCount = 0;
                var newLoggedTime = logStartDateTime;
                var querySpecs = _workItemQuerySpecConnection.GetWorkItemSpecificationsForProject(projectName);
                
                foreach (var spec in querySpecs)
                {
                    try
                    {
                        var mostRecentWorkItemDateFromSpec = logStartDateTime;
                        // No connection or store gives no items for the spec.
                        foreach (WorkItem workItem in (System.Collections.IEnumerable)QueryWorkItemsBySpec(spec, logStartDateTime, projectName) ?? new WorkItem[0])
                        {
                            // Converted to UTC before comparing, because the floor read back from
                            // the log is also kept in UTC.
                            DateTime changeDate = workItem.ChangedDate.ToUniversalTime();
                            // The log keeps whole seconds, so the compare drops the sub-second
                            // ticks too; otherwise the last logged item is logged again.
                            changeDate = changeDate.AddTicks(-(changeDate.Ticks % TimeSpan.TicksPerSecond));
                            // Strictly later only: an item whose change time equals the floor was
                            // already logged by an earlier run.
                            if (logStartDateTime.CompareTo(changeDate) < 0)
                            {
                                // The item key is the project name followed directly by the id
                                // with no separator, e.g. project "Web" and id 42 give "Web42";
                                // the event name is passed both as event and as description.
                                var entry = new BlazeFileLogEntry(changeDate, spec.EventName, spec.WorkItemType, projectName + workItem.Id.ToString(), spec.EventName);
                                entry.ToLog(_workItemDataLog);
                                logRecordCount++;
                                if (mostRecentWorkItemDateFromSpec.CompareTo(changeDate) < 0)
                                {
                                    mostRecentWorkItemDateFromSpec = changeDate;
                                }
                            }
                        }
                        // The reported date is the latest over all specs that complete; when
                        // none logs anything it stays the floor.
                        if (newLoggedTime.CompareTo(mostRecentWorkItemDateFromSpec) < 0)
                        {
                            newLoggedTime = mostRecentWorkItemDateFromSpec;
                        }
                    }
                    catch (ValidationException queryException)
                    {
                        // log all query errors, continue
                        PointsRetrieverErrorLog.Error("Work item query error", queryException);
                    }
                    catch (Microsoft.TeamFoundation.TeamFoundationServiceUnavailableException serviceException)
                    {
                        // an unreachable server fails this run's queries, not the caller's points flow
                        PointsRetrieverErrorLog.Error("Work item server unavailable", serviceException);
                    }
                }
                // Null is returned instead when the project name is null or setup and logging have
                // not both run.
                result = new Tuple<int, DateTime>(logRecordCount, newLoggedTime);
            }
            return result;
        }
       
        /// <summary>
        /// Stops data collection
        /// </summary>
        public void StopDataCollection()
        {
            DataCollectionIsActive = false;
            // Clearing the name means a later query cannot reuse the old project until it is
            // resolved again.
            _tfsProjectName = null;
        }
       
        /// <summary>
        /// Returns an empty list; nothing is uploaded from the log for this data source.
        /// </summary>
        /// <param name="dbConnectionString">database connection string</param>
        /// <param name="startDateTime"></param>
        /// <returns>An empty list</returns>
        public List<string> UploadDataFromLog(string dbConnectionString, DateTime? startDateTime = null)
        {
            return new List<string>();
        }
        
        /// <summary>
        /// Does not update any points for this data source.
        /// </summary>
        /// <param name="filePath">full path to the BLZ log file</param>
        /// <param name="contestRecord">complete contest record (for reward parameters)</param>
        /// <param name="dbConnectionString">database connection string</param>
        /// <returns>always 0</returns>
        public int UpdatePointsForLogFile(string filePath, ContestList contestRecord, string dbConnectionString)
        {
            return 0;
        }
        
        /// <summary>
        /// Gets the greatest event date for all the events in the log file provided.
        /// </summary>
        /// <param name="logFilePath">Path and file name to parse</param>
        /// <returns></returns>
        private DateTime getDateOfLastWorkItemInLog(string logFilePath)
        {
            // SqlDateTime.MinValue is the floor for an empty log, so the first run takes every
            // item returned by the queries.
            var lastEventTime = (DateTime)SqlDateTime.MinValue;
            // The file must already exist; FileMode.Open throws if it does not, and that exception
            // is not caught here.
            using (var logFile = new StreamReader(new FileStream(logFilePath, FileMode.Open, FileAccess.Read)))
            {
                try
                {
                    string dataLine;
                    while ((dataLine = logFile.ReadLine()) != null)
                    {
                        // ReadLine yields null only at end of file, so a NullReferenceException
                        // here comes from parsing a line, not from reaching the end; every event
                        // up to that line still counts.
                        var evt = new BlazeFileLogEntry(dataLine);
                        // Both sides of the compare are in UTC, as the stored value is.
                        if (lastEventTime.CompareTo(evt.EventDate.ToUniversalTime()) < 0)
                        {
                            lastEventTime = evt.EventDate.ToUniversalTime();
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    // normal case when file is empty
                }
                catch (IOException)
                {
                    // read errors leave the date found so far
                }
            }
            return lastEventTime;
        }
        
        /// <summary>
        /// Gets the current TFS name for a loaded vsSolution.
        /// </summary>
        /// <returns>name of project if connection success, null if not mapped to a tfs project</returns>
        private string GetProjectNameForTFSWorkspace(string localMappedFile)
        {
            if (string.IsNullOrEmpty(localMappedFile))
            {
                PointsRetrieverErrorLog.Info("Attempt to retrieve points from TFS while a solution was not open.");
                return null;
            }
            var status = TfsConnectionFactory.GetTfsConnectionObjFromLocalFile(localMappedFile);
            // Any nonzero status from the factory, including a workspace with no team project,
            // counts as unmapped.
            if (status != 0)
            {
                PointsRetrieverErrorLog.Warn("Current solution file not mapped to TFS project or connection problem using " + localMappedFile);
                return null;
            }
            return TfsConnectionFactory.TfsTeamProject.Name;
        }
        
        /// <summary>
        /// Full WIQL formatted query for specified timeframe and default query
        /// </summary>
        /// <param name="querySpec">The event definition WIQL spec to use </param>
        /// <param name="startDate">The ceiling date to use for the search</param>
        /// <returns>Items retrieved from TFS if connection successful</returns>
        private WorkItemCollection QueryWorkItemsBySpec(WorkItemQuerySpecification querySpec, DateTime startDate, string projectName)
        {
            WorkItemCollection result = null;
            var tfsConnection = TfsConnectionFactory.TfsConnection;
            if (tfsConnection != null)
            {
                // Authentication may show a credentials prompt because the connection uses UI
                // credentials.
                tfsConnection.EnsureAuthenticated();
                var store = tfsConnection.GetService<WorkItemStore>();
                if ((store != null) && (string.IsNullOrEmpty(projectName) == false))
                {
                    var query = new Query
                        (
                            store,
                            querySpec.GetSanitizedWiqlSpecification(),
                            querySpec.GetQueryParameters(startDate, projectName),
                            false
                        );
                    result = query.RunQuery();
                }
            }
            return result;
        }
        
        private static DTE2 getDte2()
        {
            try
            {
                // The IDE can be unavailable while shutting down or outside the shell; the COM
                // failures are turned into null so callers skip collection.
                return (DTE2)Package.GetGlobalService(typeof(DTE));
            }
            catch (InvalidComObjectException)
            {
                return null;
            }
            catch (COMException)
            {
                return null;
            }
        }      
    }
}
