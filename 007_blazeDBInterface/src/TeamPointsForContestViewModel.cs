using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace blazeDBInterface
{
    /// <summary>
    /// Code to get/set team points for a contest
    /// </summary>
    public class TeamPointsForContestViewModel
    {
        string connectionString;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionStringParam">The connection string to be passed through to calls on object</param>
        public TeamPointsForContestViewModel(string connectionStringParam)
        {
            if (connectionStringParam != null)
            {
                connectionString = connectionStringParam;
            }
        }

        /// <summary>
        /// Saves the team points for a contest, when online.
        /// </summary>
        /// <param name="teamId">The team Id to get points for</param>
        /// <param name="contestId">The contest ID</param>
        /// <param name="points">The team points</param>
        public int PushTeamPointsForContest(int teamId, int contestId, int points, DateTime? localLastModified)
        {
            int retCode = points;
            DateTime? lastModified = localLastModified;
            // If we have garbage for a date, set it to the minimum DB-supported date
            if (lastModified == null || lastModified < SqlDateTime.MinValue.Value)
            {
                lastModified = SqlDateTime.MinValue.Value;
            }
            
            // With no connection string nothing is saved, yet the points are still returned, so
            // callers cannot tell this from success.
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext dataContext = new blazeDBConnectionContext(connectionString))
                    {
                        var teamPtsForContests = dataContext.blazeDBConnection.TeamPointsForContests;
                        // Query the DB; returns 0 or 1 items
                        TeamPointsForContest storedTeamPoints = teamPtsForContests.SingleOrDefault(sel => (sel.TeamId == teamId) && (sel.ContestId == contestId));
                        // If record exists, update the table
                        if (storedTeamPoints != null)
                        {
                            // The update overwrites the stored values unconditionally; the date is
                            // not compared first.
                            storedTeamPoints.Points = points;
                            storedTeamPoints.LastUpdatedDate = lastModified;
                            dataContext.blazeDBConnection.SubmitChanges();
                        }
                        else
                        {
                            // Otherwise, create a new record and put it into the database
                            TeamPointsForContest newTeamPoints = new TeamPointsForContest()
                                                          {TeamId = teamId, 
                                                           ContestId = contestId, 
                                                           Points = points, 
                                                           LastUpdatedDate = lastModified };
                            dataContext.blazeDBConnection.TeamPointsForContests.InsertOnSubmit(newTeamPoints);
                            dataContext.blazeDBConnection.SubmitChanges();
                        }
                    }
                }
                catch (SqlException)
                {
                    // -1 signals failure; a real point total of -1 would look the same.
                    retCode = -1;
                }
                catch (InvalidOperationException)
                {
                    retCode = -1;
                }

            }
            return retCode;
        }

        /// <summary>
        /// Get a list of team points for a team, over all contests
        /// </summary>
        /// <param name="teamId">The team ID</param>
        /// <returns>A list of points for a team over all contests</returns>
        public List<TeamPointsForContest> PullPointsForAllContests(int teamId)
        {
            List<TeamPointsForContest> retList = new List<TeamPointsForContest>();
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext dataContext = new blazeDBConnectionContext(connectionString))
                    {
                        var itemsForContestAndTeam = from items in dataContext.blazeDBConnection.TeamPointsForContests
                                                     where items.TeamId == teamId
                                                     select items;
                        // AddRange runs the query while the context is still open; deferring it
                        // past the using block would query a disposed context.
                        retList.AddRange(itemsForContestAndTeam);
                    }
                }
                catch (SqlException)
                {
                    // Return empty list
                }

            }
            return retList;
        }

        /// <summary>
        /// Not supported in SQL on the service, so code local to the desktop
        /// </summary>
        /// <param name="userContestData">The data describing the user contest</param>
        /// <returns>The currently awarded points</returns>
        private int GetCurrentPoints(UserPointsForContestQueryResult userContestData)
        {
            int retPoints = 0;
            if (userContestData != null)
            {
                // A null Points value counts as zero points.
                if (userContestData.Points != null)
                {
                    retPoints = userContestData.Points.Value;
                }
            }
            return retPoints;
        }
    }
}
