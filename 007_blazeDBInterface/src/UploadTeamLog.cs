using System;
using System.Linq;
using System.IO;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections.Generic;
using LogFileControl;
using System.Data.Linq;

namespace blazeDBInterface
{

    /// <summary>
    /// Exposes update of the Team Log Entries in the database
    /// </summary>
   public class UploadTeamLog
    {
        string connectionString;

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="connectionStrP">The connection string for the database</param>
        public UploadTeamLog(string connectionStrP)
        {
            if (connectionStrP != null)
            {
                connectionString = connectionStrP;
            }
        }

       /// <summary>
       /// Upload data from the Log File Entry to the team log
       /// </summary>
       /// <param name="artifactId">The artifact ID</param>
       /// <param name="teamId">The team ID - an integer</param>
       /// <param name="logFileData">The data to upload to the DB tables</param>
       /// <returns>True if the data was updated, False if not</returns>
       public bool UploadLogsForTeamAndArtifactId(string artifactId, Nullable<int> teamId, List<TeamLog> logFileData)
        {
            bool retCode = true;
            // Without both keys there is no timestamp to compare against, so the upload is refused
            // and false is returned.
            if ((artifactId != null) && (teamId != null))
            {
                try
                {
                    using (blazeDBConnectionContext dataContext = new blazeDBConnectionContext(connectionString))
                    {
                        // find last update date that we have in the database.
                        var teamLogEntries = dataContext.blazeDBConnection.TeamLogs;
                        // Query the DB for the latest timestamp of this team and artifact
                        var dbtlog = from lentry in teamLogEntries
                                     where ((lentry.TeamId == teamId) && (lentry.ArtifactId == artifactId))
                                     select lentry.Timestamp;
                        // Max over an empty set of nullable timestamps gives null rather than
                        // throwing.
                        var databaseLastUpdatedDate = dbtlog.Max();

                        // If the TeamId and ArtifactId are not in the database, there will be no results. Use the min date.
                        if (databaseLastUpdatedDate == null)
                        {
                            // SqlDateTime.MinValue is the earliest date SQL Server's DateTime
                            // accepts, so every entry with a timestamp counts as newer.
                            databaseLastUpdatedDate = SqlDateTime.MinValue.Value;
                        }

                        // Only take the entries from the file source whose dates are strictly newer.
                        var logEntries = logFileData.Where(logEntry => databaseLastUpdatedDate.Value.CompareTo(logEntry.Timestamp) < 0);

                        // Load the results into the database
                        dataContext.blazeDBConnection.TeamLogs.InsertAllOnSubmit(logEntries);
                        // Insertion is lazy; the Where filter runs during SubmitChanges.
                        // FailOnFirstConflict stops at the first conflict, which is caught below.
                        dataContext.blazeDBConnection.SubmitChanges(ConflictMode.FailOnFirstConflict);
                    }
                }
                catch (ChangeConflictException caughtError)
                {
                    // A conflict is logged at Info level and reported as false, not rethrown.
                    UploadTeamLogErrorLog.Info("Upload concurrency conflict for team " + teamId.Value.ToString() + " and artifactid " + artifactId, caughtError);
                    retCode = false;
                }
                catch (SqlException ex)
                {
                    UploadTeamLogErrorLog.Error(@"SQL exception loading data to the database", ex);
                    retCode = false;
                }
            }
            else
            {
                retCode = false;
            }
            return retCode;
        }

        /// <summary>
        /// Exposes log for code in DB layer
        /// </summary>
        private static LogFileControl.Log4NetWrapper UploadTeamLogErrorLog
        {
            get
            {
                LogFileControl.Log4NetWrapper uploadteamlogLogger = new LogFileControl.Log4NetWrapper();
                uploadteamlogLogger.SetupLog(@"Blaze");
                return uploadteamlogLogger;
            }
            set
            {

            }
        }
    }
}
