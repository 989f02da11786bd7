using BlazeDataInterface;
using blazeDBInterface;
using LogFileControl;
using System;
using System.Collections.Generic;
using DRAVEVIO.MainApp.Properties;
using System.IO;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// Keeps per log file, per contest points in a repository file under the log directory and
    /// syncs them with the database.
    /// </summary>
    class LogViewPoints
    {
        private LogStatisticsRepository logStatistics;
        private string logStatisticsRepositoryFilePath;
        private LogFilePointsCalculator CurrentFileCalculator;

        /// <summary>
        /// initialize a certain views points repository.
        /// </summary>
        public LogViewPoints()
        {
            logStatistics = new LogStatisticsRepository();
            logStatisticsRepositoryFilePath = Path.Combine(BlazeFileLoggerFactory.LogDirectoryPath, Settings.Default.logStatisticsRepository);
            CurrentFileCalculator = new LogFilePointsCalculator();
        }

        /// <summary>
        /// Here we do two things. 
        ///     1 - we update the aggregate 
        ///     2 - In the situation that the aggregate is missing we upload all 
        /// points from course track if they are available. 
        /// </summary>
        /// <param name="contestListData">The contests.</param>
        /// <param name="dbConnectionString">The database connection string.</param>
        /// <param name="uivm">The user identity.</param>
        public void InitializeDataSources(List<ContestList> contestListData, string dbConnectionString, UserIdentityViewModel uivm)
        {
            // The classification table must be loaded before any log file is scored below.
            CurrentFileCalculator.InitializeClassificationTable(dbConnectionString);

            // With an existing repository, a read failure falls back to restoring points from the
            // database instead of starting from zero.
            if (contestListData != null && File.Exists(logStatisticsRepositoryFilePath))
            {
                try
                {
                    LoadAndUpdatePoints(contestListData);
                }
                catch (IOException)
                {
                    PullUserPointsFromDB(contestListData, uivm, dbConnectionString);
                }
                catch (InvalidOperationException)
                {
                    PullUserPointsFromDB(contestListData, uivm, dbConnectionString);
                }                
            }
            else
            {
                // With no repository file, the aggregate's points are rebuilt from the database
                // per contest.
                LogUploadControl.CheckForUpgrade();
                if (contestListData != null)
                {
                    RecoverHistoricalDataInPointsRepo(contestListData, dbConnectionString, uivm);
                }
            }

            // Runs on both paths, but only with contests to score the new data sources for.
            if (contestListData != null)
            {
                AddLogsFromNewDataSources(contestListData);
            }
        }

        /// <summary>
        /// Check if current time duration is different then modified time duration. If true then
        /// recalculating points and save new value into .xls file 
        /// </summary>
        public void UpdatePointsIfLogFileModified(string currentFile, List<ContestList> Contests)
        {
            if (currentFile != null)
            {
                FileInfo file = new FileInfo(currentFile);
                // Only rescores when the file was written after the last recorded time, avoiding
                // repeated parsing of unchanged logs.
                if (file.LastWriteTimeUtc > logStatistics.GetLastModified(currentFile))
                {
                    UpdatePointsForLogFileAllContests(currentFile, Contests, file.LastWriteTimeUtc);
                }
            }
        }

        /// <summary>
        /// Helper function for updating points for inputted log file for all contests.
        /// </summary>
        private void UpdatePointsForLogFileAllContests(string currentFile, List<ContestList> Contests, DateTime lastWriteTimeUTC)
        {
            List<LogFile> currFileResult = null;
            try
            {
                // A missing or unreadable file is skipped silently, leaving existing points
                // untouched.
                currFileResult = CurrentFileCalculator.GetStatisticsForLogFile(currentFile);
            }
            catch (ArgumentNullException) { }
            catch (IOException) { }
            if (currFileResult != null && currFileResult.Count > 0)
            {
                foreach (var contest in Contests)
                {
                    // Points go only to contests open at the file's last write time, and only
                    // records whose schema version matches the contest's level number.
                    if (contest.IsValidContestByDate(lastWriteTimeUTC))
                    {
                        foreach (var record in currFileResult)
                        {
                            if (contest.LevelNumber == record.PointSchemaVersion)
                            {
                                logStatistics.SetPoints(currentFile, contest.Id, record.Points);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recover historical data for the current user into the blaze aggregate
        /// and refresh the load statistics.
        /// </summary>
        /// <param name="contestListData">The contests.</param>
        /// <param name="dbConnectionString">The database connection string.</param>
        /// <param name="uivm">The user identity.</param>
        private void RecoverHistoricalDataInPointsRepo(List<ContestList> contestListData, string dbConnectionString, UserIdentityViewModel uivm)
        {
            UserPointsForContestViewModel vm = new UserPointsForContestViewModel(dbConnectionString);

            foreach (var current in contestListData)
            {
                int contestID = current.Id;
                int userID = uivm.GetUserIdentityID();
                // A user ID of -1 means no identity, so nothing is recovered; a result of -1 from
                // the query means no points for that contest.
                if (UserIdentityViewModel.DefaultId != userID && vm != null)
                {
                    int ptsDB = vm.DoQueryRecoverHistoricalPointsForContest(userID, contestID);
                    if (-1 != ptsDB)
                    {
                        // store the recovered points in the aggregate

                        logStatistics.SetPoints(LogUploadControl.AggregateFileName, contestID, ptsDB);
                    }
                }
            }
            // Saved once after all contests, so a failure mid-loop loses every recovered value.
            logStatistics.Save(logStatisticsRepositoryFilePath);
        }

        /// <summary>
        /// return points of selected contest, further down in the callgraph we check for null contest settings.
        /// </summary>
        /// <param name="selectedContest">The selected contest.</param>
        public int GetPoints(ContestList selectedContest)
        {
            if (selectedContest != null)
                return logStatistics.GetPoints(selectedContest.Id);

            return 0;
        }

        /// <summary>
        /// return points of current file of selected contest, further down in the callgraph we check for null contest settings.
        /// </summary>
        /// <param name="currentFile">The current log file.</param>
        /// <param name="selectedContest">The selected contest.</param>
        public int GetPointsCurrentFile(string currentFile, ContestList selectedContest)
        {
            if (currentFile != null && selectedContest != null)
                return logStatistics.GetPoints(currentFile, selectedContest.Id);

            return 0;
        }


        /// <summary>
        /// return the sum of points over all given contests
        /// </summary>
        /// <param name="contests">The contests.</param>
        public int GetPointsAllContests(List<ContestList> contests)
        {
            int ptsValue = 0;

            foreach (ContestList current in contests)
            {
                ptsValue += logStatistics.GetPoints(current.Id);
            }

            return ptsValue;
        }

        /// <summary>
        /// this updates the aggregate file and upload the points of current user to the blaze database
        /// </summary>
        /// <param name="currentLogFileName">The current log file.</param>
        /// <param name="contests">The contests.</param>
        /// <param name="uivm">The user identity.</param>
        /// <param name="dbConnectionStr">The database connection string.</param>
        public bool UpdatePointsAndAggregateLogs(string currentLogFileName, List<ContestList> contests, UserIdentityViewModel uivm, string dbConnectionStr)
        {
            List<string> filesListed = new List<string>();

            AddLogsFromNewDataSources(contests);

            // read the current repository
            try
            {
                LoadAndUpdatePoints(contests);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }

            // aggregate logs - returns the list of files that were aggregated
            LogUploadControl.SetConnectionString(dbConnectionStr);
            // The files returned were folded into the aggregate, so they are deleted and the
            // repository reloaded to move their points onto the aggregate.
            filesListed = LogUploadControl.AggregateLogs(currentLogFileName);

            if (filesListed != null && filesListed.Count > 0)
            {
                // remove files that are collected
                foreach (string name in filesListed)
                {
                    if (File.Exists(name))
                    {
                        safeRemoveLogFile(name);
                    }
                }

                // read the current repository
                try
                {
                    // Reloading after deletion makes missing files merge their points into the
                    // aggregate entry.
                    LoadAndUpdatePoints(contests);
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
            }
            // upload points to database
            return PushUserPointsToDB(contests, uivm, dbConnectionStr);
        }

       /// <summary>
       /// retrieve the points from the database and use that for recovery purpose.
       /// </summary>
       /// <param name="contestList">The contests.</param>
       /// <param name="uivm">The user identity.</param>
       /// <param name="dbConnectionStr">The database connection string.</param>
       /// <returns>whether any points were retrieved</returns>
        private bool PullUserPointsFromDB(List<ContestList> contestList, UserIdentityViewModel uivm, string dbConnectionStr)
        {
            UserPointsForContestViewModel vm = new UserPointsForContestViewModel(dbConnectionStr);
            List<UserPointsForContest> lstUserPts = new List<UserPointsForContest>();
            if (null != uivm && uivm.GetUserIdentityID() != UserIdentityViewModel.DefaultId)
            {
                lstUserPts = vm.PullPointsForAllContests(uivm.GetUserIdentityID());

                foreach (var pts in lstUserPts)
                {
                    // A null point total from the database is stored as zero.
                    int points = pts.Points != null ? (int)pts.Points : 0;
                    logStatistics.SetPoints(LogUploadControl.AggregateFileName, pts.ContestID, points);
                    // Saved after every contest so a failure part way still keeps the points
                    // already pulled.
                    logStatistics.Save(logStatisticsRepositoryFilePath);
                }
            }
            return (lstUserPts.Count > 0);
        }

        /// <summary>
        /// UI and Logic for pushing points to the database if the user is signed in. Else
        /// this function returns false.
        /// </summary>
        /// <param name="uivm">user info</param>
        /// <returns>was the database update successful</returns>
        private bool PushUserPointsToDB(List<ContestList> contestList, UserIdentityViewModel uivm, string dbConnectionStr)
        {
            DateTime now = DateTime.UtcNow;
            bool ret = false;
            bool failed = false;
            if (null != uivm && uivm.GetUserIdentityID() != UserIdentityViewModel.DefaultId)
            {
                if (contestList != null)
                {
                    foreach (var current in contestList)
                    {
                        // Only contests open right now are pushed; points for closed contests stay
                        // local.
                        if (current.IsValidContestByDate(now))
                        {                            
                            int pts = logStatistics.GetPoints(current.Id);
                            DateTime? lastWritten = logStatistics.GetLastModified(LogUploadControl.AggregateFileName);

                            var result = new UserPointsForContestViewModel(dbConnectionStr).PushUserPointsForContest(uivm.EstablishedUserIdentity.Id, current.Id, pts, lastWritten);
                            // One failed contest makes the result false, whatever the others give.
                            failed |= result < 0;
                            ret = !failed; // returns true even when no points were effected
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// This function supports logic to work around file locking within .NET
        /// </summary>
        /// <param name="name">The file to remove.</param>
        private void safeRemoveLogFile(string name)
        {
            try
            {
                // Opening with Truncate and no sharing empties the file and fails if another
                // process holds it, so a locked file is left in place.
                var stream = new FileStream(name, FileMode.Truncate, FileAccess.ReadWrite, FileShare.None);
                stream.Close();
                File.Delete(name);
            }
            catch(IOException) { }
            
        }

        /// <summary>
        /// Load repository to in-memory statistics table and updates their contents.
        /// </summary>
        /// <param name="contests">The contests.</param>
        internal void LoadAndUpdatePoints(List<ContestList> contests)
        {
            try
            {
                ICollection<string> logFilesList = logStatistics.LoadFromFile(logStatisticsRepositoryFilePath);
                HashSet<string> nameSet = new HashSet<string>(logFilesList);

                foreach (string filename in nameSet)
                {
                    // The aggregate entry has no backing log file, so it is never rescored or
                    // merged into itself.
                    if (!filename.Equals(LogUploadControl.AggregateFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (File.Exists(filename))
                        {
                            UpdatePointsForLogFileAllContests(filename, contests, logStatistics.GetLastModified(filename));
                        }
                        else
                        {
                            // A log file that no longer exists has its points folded into the
                            // aggregate so they are not lost.
                            logStatistics.MergePoints(filename, LogUploadControl.AggregateFileName);
                        }

                    }
                }
                logStatistics.Save(logStatisticsRepositoryFilePath);
            }
            catch (IOException e)
            {
                // A read error is rethrown, whether or not the file exists, so callers can fall
                // back to the database.
                throw e;
            }
            catch (InvalidOperationException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Get logs from new data sources for points
        /// </summary>
        /// <param name="list">The contests.</param>
        void AddLogsFromNewDataSources(List<ContestList> list)
        {
            foreach (var name in DataSourceControl.GenerateDataFromQueryableSources())
            {
                AddNewLogFileForPoints(name, list);
            }
            //Add log files from blaze_log folder for points.
            AddNewLogFileForPoints(BlazeFileLoggerFactory.blazeLogFileName, list);
        }

        /// <summary>
        /// Add log file for points
        /// </summary>
        /// <param name="logfile">The log file.</param>
        /// <param name="list">The contests.</param>
        private void AddNewLogFileForPoints(string logfile, List<ContestList> list)
        {
            FileInfo file = new FileInfo(logfile);
            // Reloading first picks up writes made since the last load, so scoring starts from the
            // saved state.
            logStatistics.LoadFromFile(logStatisticsRepositoryFilePath);
            UpdatePointsForLogFileAllContests(logfile, list, file.LastWriteTimeUtc);
            logStatistics.Save(logStatisticsRepositoryFilePath);

            // A file with no valid record gets zero for every contest, so later loads list it in
            // the repository.
            if (!logStatistics.IsValid(logfile))
            {
                foreach (var current in list)
                {
                    logStatistics.SetPoints(logfile, current.Id, 0);
                }
                logStatistics.Save(logStatisticsRepositoryFilePath);
            }
        }
    }
}
