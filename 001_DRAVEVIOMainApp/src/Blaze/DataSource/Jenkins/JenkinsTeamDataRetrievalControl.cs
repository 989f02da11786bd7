using Blaze.DependencyInjection;
using DRAVEVIO.MainApp.ViewModel;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Services;
using BlazeDataInterface;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using LogDataAnalysisTools.AnalysisTools;

namespace Blaze.DataSource.Jenkins
{
    /// <summary>
    /// A data source to retrieve team events from jenkins builds
    /// </summary>
    public class JenkinsTeamDataRetrievalControl : IDataRetrievalControlService
    {
        //logger
        LogFileControl.TeamFileLogger logger;

        /// <summary> Stores the directory path for the log file </summary>
        private string _logDirectoryPath;

        /// <summary>
        /// Constructor for a data source relating to jenkins builds. Stores a model to retrieve data from for querying.
        /// </summary>
        /// <param name="model"></param>
        public JenkinsTeamDataRetrievalControl(BlazeViewModel model)
        {
            // The model is only read from, for owned team names, team ids and subscribed job URLs;
            // it is never replaced after construction.
            Model = model;
            DataCollectionIsActive = false;
        }

        /// <summary> Whether collecting data from this source is active </summary>
        public bool DataCollectionIsActive
        {
            get;
            protected set;
        }

        /// <summary> Jenkins data source will query this for the teams and jobs to query for </summary>
        private BlazeViewModel Model
        {
            get;
            set;
        }

        /// <summary>
        /// Does any setup required to start data collection. In this case, stores the directory for the log file
        /// </summary>
        /// <param name="logDirectoryPath"></param>
        public bool SetupDataCollection(string logDirectoryPath)
        {
            // Only the directory is stored here; no file is opened until StartDataCollection
            // creates the logger, so Query and Upload need Start to have run first or logger is
            // null.
            _logDirectoryPath = logDirectoryPath;
            return true;
        }

        /// <summary>
        /// Requests a new team file logger and activates the data source. Query needs to be called to actually get data here.
        /// </summary>
        /// <param name="applicationObject"></param>
        /// <returns></returns>
        public string StartDataCollection(ref EnvDTE80.DTE2 applicationObject)
        {
            // Setup a Team Log 
            logger = LogFileControl.TeamFileLoggerFactory.CreateTeamFileLogger("Jenkins", _logDirectoryPath);

            // Only this flag gates querying; StopDataCollection clears it but keeps the logger, so
            // uploads and points can still use the same file after a stop.
            DataCollectionIsActive = true;

            return logger.LogFilePath;
        }

        /// <summary>
        /// For each owned team fetches a list of the given jobs. Gets the builds for each job and writes them out
        /// to the team's file if the build has been created since the last time it check. When called would potentially
        /// generate a tonne of log lines.
        /// </summary>
        /// <returns>The path to the log file with the new builds</returns>
        public string DoQueryToGenerateLog()
        {
            // Returning null tells DataSourceControl that no log file was produced this round, so
            // it is neither mapped nor reported.
            if (!DataCollectionIsActive)
            {
                return null;
            }

            // List of team names to grab the latest jobs for
            List<string> ownedTeamNames = GetNamesOfOwnedTeams();
            if (ownedTeamNames.Count < 1)
            {
                return null;
            }

            // The log file itself is the only record of what was already written, so read it
            // before querying to avoid logging the same build twice.
            var lastUpdatesInLog = GetLastUpdatesInLog(logger.LogFilePath);

            // Helper contructs to load the jenkins services
            XmlService xmlService = new XmlService();
            // The services are chained so that JobService can fill each job's builds and their
            // test reports in one GetJob call.
            TestResultService testResultService = new TestResultService(xmlService);
            BuildService buildService = new BuildService(xmlService, testResultService);
            JobService jobService = new JobService(xmlService, buildService);

            // Get our subscriptions from the view model and check the builds
            foreach (string teamName in ownedTeamNames)
            {
                // The team id string is the key in both the log and the lookup, so it must match
                // how TeamFileLogEntry writes and parses TeamId.
                string teamId = Model.GetTeamId(teamName).ToString();
                Dictionary<string, System.DateTime> lastUpdatesForTeam;
                if (!lastUpdatesInLog.TryGetValue(teamId, out lastUpdatesForTeam))
                {
                    lastUpdatesForTeam = new Dictionary<string, System.DateTime>();
                }

                List<string> jobsForTeam = Model.GetJenkinsSubscribedJobUrlsForTeam(teamName);
                foreach (string jobUri in jobsForTeam)
                {
                    // Only the URL is set; the returned job carries the builds.
                    Job job = jobService.GetJob(new Job { Url = new System.Uri(jobUri) });

                    System.DateTime lastUpdate;
                    if (!lastUpdatesForTeam.TryGetValue(jobUri, out lastUpdate))
                    {
                        // With no earlier entry for this job, a UTC minimum time makes every build
                        // count as new.
                        lastUpdate = new System.DateTime(System.DateTime.MinValue.Ticks, System.DateTimeKind.Utc);
                    }

                    // Builds are ordered by creation time in decreasing order
                    foreach (Build build in job.Builds.Reverse())
                    {
                        // "new" builds are decided by creation time. Osm also returns second precision for builds
                        System.DateTime buildTimestampWithSecondPrecision = build.CreationTime;
                        // Drops sub-second ticks so the compare matches the log's second
                        // precision; for example 12:00:05.730 becomes 12:00:05. Without it a build
                        // already logged at 12:00:05 would compare newer than its own entry and be
                        // logged again.
                        buildTimestampWithSecondPrecision = buildTimestampWithSecondPrecision.AddTicks(- (buildTimestampWithSecondPrecision.Ticks % System.TimeSpan.TicksPerSecond));
                        
                        // Strictly newer only; a second build created in the same second as the
                        // last logged one is skipped.
                        if(lastUpdate.CompareTo(buildTimestampWithSecondPrecision) < 0)
                        {
                            //Add builds to log with creation time and event type
                            var eventDataBuilder = new StringBuilder("{\"status\":\"", 128).Append(build.Status.ToString()).Append("\"");
                            // The tests object is added only when a filled report exists, so
                            // EventData may be just {"status":"..."}.
                            if (build.TestReport != null && build.TestReport.IsFilled)
                            {
                                DRAVEVIO.Commons.Jenkins.Data.TestResult testReport = build.TestReport;
                                eventDataBuilder.Append(",\"tests\":{\"passed\":").Append(testReport.PassedCount).Append(",\"failed\":").Append(testReport.FailedCount).Append(",\"skipped\":").Append(testReport.SkippedCount).Append("}");
                            }
                            eventDataBuilder.Append("}");
                            new LogFileControl.TeamFileLogEntry
                            {
                                Timestamp = buildTimestampWithSecondPrecision,
                                TeamId = teamId,
                                ArtifactId = jobUri,
                                EventName = "Build", 
                                EventData = eventDataBuilder.ToString()
                            }.ToLog(logger);
                        }
                    }
                }
            }
            return logger.LogFilePath;
        }

        /// <summary>
        /// Reads entries from log file and uploads them to the database
        /// </summary>
        /// <param name="dbConnectionString"></param>
        /// <param name="startDateTime"></param>
        /// <returns></returns>
        public List<string> UploadDataFromLog(string dbConnectionString, System.DateTime? startDateTime = null)
        {
            List<string> logsSent = new List<string>();

            // Get next log file to process
            string fileName = logger.LogFilePath;

            // Get access to the DB
            blazeDBInterface.UploadTeamLog db = new blazeDBInterface.UploadTeamLog(dbConnectionString);

            // Load the log file
            // --------------------------------------------------

            // Read entries into a dictionary first and then upload them
            var teamLogs = new Dictionary<int?, Dictionary<string, List<blazeDBInterface.TeamLog>>>();
            try
            {
                // FileShare.ReadWrite lets the log be read while the team logger has it open for
                // writing; an IOException here is caught and logged and upload proceeds with
                // whatever was read.
                using (StreamReader sr = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        LogFileControl.TeamFileLogEntry newEntry = new LogFileControl.TeamFileLogEntry(line);
                        // Lines without a team or artifact cannot be grouped for upload and are
                        // dropped.
                        if (string.IsNullOrEmpty(newEntry.TeamId) || string.IsNullOrEmpty(newEntry.ArtifactId))
                        {
                            continue;
                        }

                        var dbEntry = new blazeDBInterface.TeamLog(newEntry);
                        // Entries whose team id does not convert to a number are left out of the
                        // upload.
                        if (dbEntry.TeamId.HasValue)
                        {
                            if (!teamLogs.ContainsKey(dbEntry.TeamId))
                            {
                                teamLogs.Add(dbEntry.TeamId, new Dictionary<string, List<blazeDBInterface.TeamLog>>());
                            }

                            if (!teamLogs[dbEntry.TeamId].ContainsKey(dbEntry.ArtifactId))
                            {
                                teamLogs[dbEntry.TeamId].Add(dbEntry.ArtifactId, new List<blazeDBInterface.TeamLog>());
                            }

                            teamLogs[dbEntry.TeamId][dbEntry.ArtifactId].Add(dbEntry);
                        }
                    }
                }
            }
            catch(System.IO.IOException ioe)
            {
                JenkinsTeamDataRetrievalError.Error("Error reading from log file during upload", ioe);
            }          

            // Process Logs
            // -------------------------------------------------
            if (teamLogs.Count > 0) // There are multiple teams per log file here, so we need to do this
            {
                foreach (var teamId in teamLogs.Keys)
                {
                    int teamIdValue = teamId.Value;
                    foreach (var artifactId in teamLogs[teamIdValue].Keys)
                    {
                        // On the first failed upload the method stops and returns without this
                        // file, so later teams and artifacts wait for the next attempt.
                        if (!db.UploadLogsForTeamAndArtifactId(artifactId, teamIdValue, teamLogs[teamIdValue][artifactId]))
                        {
                            return logsSent;
                        }
                    }
                }

                    // The file is reported as sent only after every team and artifact group
                    // uploaded; an empty or unreadable log is never reported.
                    logsSent.Add(fileName);
                
            }

            return logsSent;
        }

        /// <summary>
        /// Given a log file path, contest record, and connection string, runs a scoring algorithm on the log file for the given
        /// contest and then updates the database with the new team points. Returns the new total points for the given set.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="contestRecord"></param>
        /// <param name="dbConnectionString"></param>
        /// <returns></returns>
        public int UpdatePointsForLogFile(string filePath, blazeDBInterface.ContestList contestRecord, string dbConnectionString)
        {
            // The returned total is the sum over every team in the points record, not just one
            // team.
            int newPoints = 0;

            // Get the time of the last change to the log file
            System.DateTime logFileModDate = System.IO.File.GetLastWriteTime(filePath);

            // Get the new points record
            var pointsRecord = new BuildPointsCalculator().GetTeamPointsForBuilds(filePath, contestRecord, 10, 10, 0.95, 10);

            // Update the database with the new points
            var teamPointsBuilder = new blazeDBInterface.TeamPointsForContestViewModel(dbConnectionString);
            foreach (int teamId in pointsRecord.Keys)
            {
                // Update the DB with the new points record
                teamPointsBuilder.PushTeamPointsForContest(teamId, contestRecord.Id, pointsRecord[teamId], logFileModDate);

                // Add to the new points
                newPoints += pointsRecord[teamId];
            }

            // Return the new total points added by all of the points used
            return newPoints;
        }

        /// <summary>
        /// Sets data source to be inactive
        /// </summary>
        public void StopDataCollection()
        {
            DataCollectionIsActive = false;
        }

        /// <summary>
        /// Reads a log file and returns a dictionary containing Team Ids to the Last
        /// Updated date for each job
        /// </summary>
        /// <param name="logPath"></param>
        /// <returns></returns>
        private static Dictionary<string, Dictionary<string, System.DateTime>> GetLastUpdatesInLog(string logPath)
        {
            var lastUpdatesInLog = new Dictionary<string, Dictionary<string, System.DateTime>>();
            // FileShare.ReadWrite lets the log be read while the team logger has it open for
            // writing.
            using (StreamReader teamLogReader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                try
                {
                    string line = teamLogReader.ReadLine();
                    while (line != null)
                    {
                        var parsedEntry = new LogFileControl.TeamFileLogEntry(line);

                        // Add a log dictionary for the team if it doesn't exist
                        Dictionary<string, System.DateTime> lastUpdatesForTeam;
                        // Entries are grouped first by team and then by artifact, keeping the
                        // latest UTC time for each pair.
                        if (!lastUpdatesInLog.TryGetValue(parsedEntry.TeamId, out lastUpdatesForTeam))
                        {
                            lastUpdatesForTeam = new Dictionary<string, System.DateTime>();
                            lastUpdatesInLog.Add(parsedEntry.TeamId, lastUpdatesForTeam);
                        }

                        // Update the last time something happened for each artifact
                        System.DateTime existingLastUpdate;
                        if (!lastUpdatesForTeam.TryGetValue(parsedEntry.ArtifactId, out existingLastUpdate))
                        {
                            existingLastUpdate = new System.DateTime(System.DateTime.MinValue.Ticks, System.DateTimeKind.Utc);
                        }
                        // The writer saves local times to the log file
                        System.DateTime readUtcTimestamp = parsedEntry.Timestamp.ToUniversalTime();
                        // Keeps the maximum timestamp, so lines can be in any order in the file.
                        if (existingLastUpdate.CompareTo(readUtcTimestamp) < 0)
                        {
                            existingLastUpdate = readUtcTimestamp;
                        }
                        lastUpdatesForTeam[parsedEntry.ArtifactId] = existingLastUpdate;

                        // Read next line of the log
                        line = teamLogReader.ReadLine();
                    }
                }
                catch (IOException)
                { }
            }

            return lastUpdatesInLog;
        }


        /// <summary>
        /// Uses the the viewmodel to obtain the names of what teams the user owns
        /// </summary>
        /// <returns>A list of team names related to the data source</returns>
        private List<string> GetNamesOfOwnedTeams()
        {
            //return a list of team names that the user is an owner of
            return Model.TeamListWithMembershipFlag
                        .Where(tm => tm.IsOwner)
                        .Select(tm => tm.TeamName).ToList();
        }

        /// <summary>
        /// Error log for the Jenkins data source
        /// </summary>
        static private LogFileControl.Log4NetWrapper JenkinsTeamDataRetrievalError
        {
            get
            {
                // A new wrapper is made and set up on every access; the setter does nothing.
                LogFileControl.Log4NetWrapper log = new LogFileControl.Log4NetWrapper();
                log.SetupLog("Blaze");
                return log;
            }
            set { }
        }
    }
}
