using System;
using System.Collections.Generic;
using EnvDTE80;
using System.Threading.Tasks;
using Blaze.State;
using blazeDBInterface;
using BlazeDataInterface;
using LogFileControl;
using Microsoft.VisualStudio.Shell.Interop;

namespace collector
{
    public class CollectorDataRetrievalControl : IDataRetrievalControlService
    {



        /// <summary>
        /// Method to verify integrity of the logging mechanism and repository contents.
        /// Start up the transition period if needed.
        /// This method should never raise an exception and communicate a failure to start.
        /// </summary>
        public bool SetupDataCollection(string logDirectoryPath)
        {
            // Set the file path to use, this will cause a mismatch in any create new log file situation, so avoid doing that, 
            // but we need to know the file path that was used in the end, before the startdatacollection point.
            if (!String.IsNullOrEmpty(logDirectoryPath))
            {
                // Must be set before userGUID and the new log file are created, since both use it.
                // An empty argument keeps the factory's current directory.
                LogFileControl.BlazeFileLoggerFactory.LogDirectoryPath = logDirectoryPath;
            }
            // assure repository integrity
            CollectorDataRetrievalControl.uuID = new userGUID();
            uuID.Initialize(LogFileControl.BlazeFileLoggerFactory.LogDirectoryPath);
            // The id stays null when it could be neither loaded nor stored.
            if (uuID.ToString() != null)
            {
                // Published as a log4net global property so every log entry can carry the user id.
                log4net.GlobalContext.Properties["blazeUUID"] = uuID.ToString();
            }
            else
            {
                CollectorDataRetrievalControlErrorLog.Error("Failed to set uuid, check directory path.");
            }
            // Kept so StartDataCollection can return it.
            _logFilePath = EventRecordModel.Session.CreateNewLogFile(false);
            
            // Success depends only on the repository state.
            return EventRecordModel.Session.RepositoryReady;
        }

        static protected LogFileControl.Log4NetWrapper CollectorDataRetrievalControlErrorLog
        {
            get
            {
                LogFileControl.Log4NetWrapper aLog = new LogFileControl.Log4NetWrapper();
                aLog.SetupLog("Blaze");
                return aLog;
            }
        }




        public static Blaze.State.userGUID uuID;
        public EventRecordModel.RecordingControl Recorder { get; set; }
        public bool DataCollectionIsActive { get; private set; }
        public bool InitializeInProgress = false;
        // Set by a stop and cleared by a start, so a setup still running at a stop leaves
        // recording off.
        bool _stopRequested;

        /// <summary>
        /// Starts the data collection in a background thread.
        /// </summary>
        /// <param name="dteobj"></param>
        public string StartDataCollection(ref EnvDTE80.DTE2 dteobj)
        {
            _stopRequested = false;
            // A recorder that runs or is starting is kept; a second one would log every event
            // twice.
            if (DataCollectionIsActive || InitializeInProgress)
            {
                return _logFilePath;
            }
            // A new recorder replaces a stopped one, even when the start conditions below
            // fail.
            Recorder = new EventRecordModel.RecordingControl(dteobj);
            // Requires SetupDataCollection to have run first, so that uuID is set and the
            // repository is ready.
            if ((uuID != null) && EventRecordModel.Session.RepositoryReady && (!this.InitializeInProgress))
            {
                // Notify everyone that the run is starting, do this on the thread.
                // Send an informational message that the session has started.
                InitializeInProgress = true;
                Task.Factory.StartNew<bool>(() =>
                {
                    // Setup runs on a thread-pool thread, so this returns the log path at once.
                    // DataCollectionIsActive is only set later by the continuation and may still
                    // be false right after the call.
                    return Recorder.SetupRecorder();
                })
                         .ContinueWith(t =>
                         {
                             InitializeInProgress = false;
                             // Recording resumes only when setup returned true and no stop came
                             // during it.
                             if (t.Result.Equals(true) && !_stopRequested)
                             {
                                 Recorder.ResumeRecording();
                                 DataCollectionIsActive = Recorder.RecordingActive;
                             }
                         });
            }
            return _logFilePath;
        }
        
        string _logFilePath;
        /// <summary>
        /// Simple lookup for the new log file path.
        /// </summary>
        /// <returns></returns>
        public string DoQueryToGenerateLog()
        {
            // Replaces the path kept from setup with the factory's current log file name.
            _logFilePath = LogFileControl.BlazeFileLoggerFactory.blazeLogFileName;
            return _logFilePath;
        }

        /// <summary>
        /// Pauses recording, waiting for the events to finish. Leave the repository untouched however, 
        /// in case further activities are needed.  
        /// </summary>
        public void StopDataCollection()
        {
            // Requires a recorder created earlier by StartDataCollection.
            _stopRequested = true;
            Recorder.PauseRecorder();
            DataCollectionIsActive = Recorder.RecordingActive;
        }

        /// <summary>
        /// Uploading log data is not performed here; always returns an empty list.
        /// </summary>
        /// <param name="dbConnectionString"></param>
        /// <param name="startDateTime"></param>
        /// <returns></returns>
        public List<string> UploadDataFromLog(string dbConnectionString, DateTime? startDateTime = null)
        {
            return new List<string>();
        }


        /// <summary>
        /// Scoring updates are not performed here; always returns 0.
        /// </summary>
        /// <param name="filePath">Filepath for the log to be updated, cannot be null or empty string.</param>
        /// <param name="contestRecord">The details of the log record to update</param>
        /// <param name="dbConnectionString">Connection string for the db being updated.</param>
        /// <returns></returns>
        public int UpdatePointsForLogFile(string filePath, ContestList contestRecord, string dbConnectionString)
        {
            return 0;
        }
    }
}
