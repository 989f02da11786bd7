using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace blazeDBInterface
{
    /// <summary>
    /// Reads and writes per-contest user points. Like TeamViewModel, a null connection string turns
    /// every call into a no-op that returns its failure value.
    /// </summary>
    public class UserPointsForContestViewModel
    {
        private String connectionString;

        public UserPointsForContestViewModel(String connectionStringParam)
        {
            if (connectionStringParam != null)
            {
                this.connectionString = connectionStringParam;
            }
        }

        /// <summary>
        /// Query for a user's historical points for the contest.
        /// Executes stored proc via linq to sql
        /// </summary>
        /// <param name="uiid">user id to query data for</param>
        /// <param name="contestID">contest supplied to query against</param>
        /// <returns>points else -1</returns>
        public int DoQueryRecoverHistoricalPointsForContest(int uiid, int contestID)
        {
            List<UserPointsForContestQueryResult> point_result = new List<UserPointsForContestQueryResult>();
            int recoveredPoints = -1;
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        point_result.AddRange(blazeDBConnectionContext.blazeDBConnection.UserPointsForContestPointsRepoRecoveryProc(uiid, contestID));
                    }
                    // No row for the user and contest leaves -1.
                    if (point_result.Count > 0)
                    {
                        UserPointsForContestQueryResult userContestData = point_result.First();
                        recoveredPoints = GetCurrentPoints(userContestData);
                    }
                }
                catch (SqlException)
                {
                    recoveredPoints = -1;
                }
            }
            return recoveredPoints;
        }

        /// <summary>
        /// Query for a user's points with respect to a contest
        /// Executes stored proc via linq to sql
        /// </summary>
        /// <param name="uiid">user id to query data for</param>
        /// <param name="contestID">contest supplied to query against</param>
        /// <returns>points else -1</returns>
        public int DoQueryUserPointsForContestProc(int uiid, int contestID)
        {
            int queriedPoints = -1;
            List<UserPointsForContestQueryResult> point_result = new List<UserPointsForContestQueryResult>();
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        point_result.AddRange(blazeDBConnectionContext.blazeDBConnection.UserPointsForContestProc(uiid, contestID));
                    }
                    if (point_result != null)
                    {
                        UserPointsForContestQueryResult userContestData = point_result.FirstOrDefault();
                        queriedPoints = GetCurrentPoints(userContestData);
                    }
                }
                catch (SqlException)
                {
                    queriedPoints = -1;
                }
            }
            return queriedPoints;
        }

        /// <summary>
        /// Method to update remote resident user db for a user's points and date of modification
        /// </summary>
        /// <param name="uiid">user id of entry</param>
        /// <param name="contestID">contest id of entry</param>
        /// <param name="points">points to update</param>
        /// <param name="localLastModified">date stamp of reference for stat rewrite</param>
        /// <returns>points set, else -1 on failure</returns>
        public int PushUserPointsForContest(int uiid, int contestID, int points, DateTime? localLastModified)
        {
            int pointsSet = points;
            // SQL datetime cannot store dates before 1753-01-01. A null date or DateTime.MinValue
            // is clamped to that floor so the write does not overflow.
            if (localLastModified == null || localLastModified < SqlDateTime.MinValue.Value)
            {
                localLastModified = SqlDateTime.MinValue.Value;
            }
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        UserPointsForContest selectPushEntry = blazeDBConnectionContext.blazeDBConnection.UserPointsForContests
                            .SingleOrDefault( sel =>
                            sel.UIID == uiid && sel.ContestID == contestID);
                        if (selectPushEntry != null)
                        {
                            selectPushEntry.Points = points;
                            selectPushEntry.LastUpdatedDate = localLastModified;
                            blazeDBConnectionContext.blazeDBConnection.SubmitChanges();
                        }
                        else
                        {
                            UserPointsForContest pushDBStat = new UserPointsForContest
                            {
                                UIID = uiid,
                                ContestID = contestID, Points = points,
                                LastUpdatedDate = localLastModified
                            };
                            blazeDBConnectionContext.blazeDBConnection.UserPointsForContests.InsertOnSubmit(pushDBStat);
                            blazeDBConnectionContext.blazeDBConnection.SubmitChanges();
                        }
                    }

                }
                catch (System.Data.SqlClient.SqlException)
                {
                    pointsSet = -1;
                }
                catch (System.InvalidOperationException)
                {
                    pointsSet = -1;
                }
            }
            return pointsSet;
        }

        /// <summary>
        /// Pull any records we have for user
        /// </summary>
        /// <param name="uiid">user id to query</param>
        /// <returns>points for user</returns>
        public List<UserPointsForContest> PullPointsForAllContests(int uiid)
        {
            List<UserPointsForContest> contestScoreList = new List<UserPointsForContest>();
            //Get values for any records we have

            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        IEnumerable<UserPointsForContest> query = blazeDBConnectionContext.blazeDBConnection.UserPointsForContests.Where(
                            items => items.UIID == uiid);
                        // The query is lazy. AddRange must run inside the using block, before the
                        // context is disposed.
                        contestScoreList.AddRange(query);
                    }
                }
                catch (System.Data.SqlClient.SqlException)
                {
                }
            }
            return contestScoreList;
        }

        /// <summary>
        /// Returns points for user contest result else 0
        /// </summary>
        /// <param name="userContestData">single element supplied with points result</param>
        /// <returns>0 when empty, else points</returns>
        private int GetCurrentPoints(UserPointsForContestQueryResult userContestData)
        {
            int resultPoints = 0;
            if (userContestData != null)
            {
                if (userContestData.Points != null)
                {
                    resultPoints = userContestData.Points.Value;
                }
            }
            return resultPoints;
        }
    }
}
