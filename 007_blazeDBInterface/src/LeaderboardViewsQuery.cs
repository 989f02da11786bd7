/*
 * Runs leaderboard reads against the database named by the connection string given at
 * construction. DoQuery puts a caller-supplied view name into SQL text after a pattern check. The
 * other queries call stored-procedure methods on the data context with the selected contest's Id,
 * keep only rows with positive points and sort them from highest to lowest. Each query opens and
 * disposes its own context, returns null when a SQL error is caught, and returns an empty list
 * without querying when no connection string was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace blazeDBInterface
{
    public class LeaderboardViewsQuery
    {
        /// <summary>
        /// Stays null when the constructor gets null, which turns every query into a no-op
        /// returning an empty list.
        /// </summary>
        private String connectionString;
        public LeaderboardViewsQuery(String connectionStr)
        {
            if (connectionStr != null)
            {
                connectionString = connectionStr;
            }
        }

        public List<LeaderboardQueryResult> DoQuery(String view)
        {
            // The text is built before the name check but is only sent once IsSafeViewName accepts
            // the name.
            string queryText = "SELECT nickname,Points" + " FROM " + view + " GO";
            List<LeaderboardQueryResult> returnList = new List<LeaderboardQueryResult>();
            if (connectionString != null)
            {
                if (!IsSafeViewName(view))
                {// only plain or bracketed (schema-qualified) object names may be placed in the query
                    // null, not an empty list, tells the caller the name was rejected.
                    return null;
                }
                try
                {// try the query
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    { 
                        System.Collections.IEnumerable executionResult = blazeDBConnectionContext.blazeDBConnection.ExecuteQuery(typeof(LeaderboardQueryResult), queryText, new object[0]);
                        // The rows are copied inside the using block so they are read before the
                        // context is disposed.
                        returnList.AddRange((IEnumerable<LeaderboardQueryResult>)executionResult);
                    }
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    // if there's a SQL exception with the query, ignore it and return no results
                    returnList = null;
                }
            }
            return returnList;
        }

        private static bool IsSafeViewName(String view)
        {
            // Accepts one or more dot-separated parts, each either word characters or a bracketed
            // name with no brackets inside. Example: [dbo].[CurrentLeaderboardView] and Leaders
            // pass, while a name with a space, semicolon or quote outside brackets fails.
            return view != null && Regex.IsMatch(view, @"^(\[[^\[\]]+\]|\w+)(\.(\[[^\[\]]+\]|\w+))*$");
        }

        #region Add queries used locally from table and procs on database to this class


        /// <summary>
        /// selectedContest must be non-null; its Id is read without a check, and a
        /// NullReferenceException is not caught here.
        /// </summary>
        public List<LeaderboardQueryResult> LeaderboardForContestQuery(ContestList selectedContest)
        {
            List<LeaderboardQueryResult> returnList = new List<LeaderboardQueryResult>();
            if (connectionString != null)
            {
                try
                {// try the query 
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // Only this query checks blazeDBConnectedOK; a context that reports no
                        // connection gives null, as a SQL error does.
                        if (blazeDBConnectionContext.blazeDBConnectedOK)
                        {
                            // Example: rows with points 5, 0 and 12 come back as 12 then 5, and
                            // the zero row is dropped.
                            var points = blazeDBConnectionContext.blazeDBConnection.LeaderboardForContestProc(selectedContest.Id).Where(leaderboardViewRec => (leaderboardViewRec.Points > 0)).OrderByDescending(leaderboardViewRec => leaderboardViewRec.Points);
                            returnList.AddRange(points);

                        }
                        else
                        {
                            returnList = null;
                        }
                    }
                }

                catch (System.Data.SqlClient.SqlException)
                {
                    returnList = null;
                }
            }
            return returnList;
        }

        public List<LeaderboardQueryResult> LeaderboardForTeamAndContestQuery(String teamName, ContestList selectedContest)
        {
            List<LeaderboardQueryResult> returnList = new List<LeaderboardQueryResult>();
            if (connectionString != null)
            {
                try
                {// try the query
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // teamName is passed as given together with the contest Id; the same
                        // positive-points filter and descending order apply.
                        var points = blazeDBConnectionContext.blazeDBConnection.LeaderboardForTeamAndContestProc(teamName, selectedContest.Id).Where(leaderboardViewRec => (leaderboardViewRec.Points > 0)).OrderByDescending(leaderboardViewRec => leaderboardViewRec.Points);
                        returnList.AddRange(points);
                    }
                }

                catch (System.Data.SqlClient.SqlException)
                {// if there's a SQL exception with the query, ignore it and try again at next click
                    returnList = null;
                }
            }
            return returnList;
        }

        public List<LeaderboardQueryResult> TopCommandsForLeadersQuery(String teamName, ContestList selectedContest)
        {
            List<LeaderboardQueryResult> returnList = new List<LeaderboardQueryResult>();
            if (connectionString != null)
            {
                try
                {// try the query 
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // Takes the team name, the contest Id and the fixed value 6; result rows
                        // go through the same filter and ordering as the other queries.
                        var points = blazeDBConnectionContext.blazeDBConnection.TopCommandsForLeadersProc(teamName, selectedContest.Id, 6 )
                            .Where(leaderboardViewRec => (leaderboardViewRec.Points > 0))
                            .OrderByDescending(leaderboardViewRec => leaderboardViewRec.Points);
                        returnList.AddRange(points);
                    }
                }

                catch (System.Data.SqlClient.SqlException)
                {
                    returnList = null;
                }
            }
            return returnList;
        }

        public List<LeaderboardQueryResult> LeaderboardForTeamsQuery(ContestList selectedContest)
        {//LeaderboardForTeamsProc
            List<LeaderboardQueryResult> returnList = new List<LeaderboardQueryResult>();
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // Takes only the contest Id; filtering and ordering match the other
                        // queries.
                        var points = blazeDBConnectionContext.blazeDBConnection.LeaderboardForTeamsProc(selectedContest.Id).Where(leaderboardViewRec => (leaderboardViewRec.Points > 0)).OrderByDescending(leaderboardViewRec => leaderboardViewRec.Points);
                        returnList.AddRange(points);
                    }
                }

                catch (System.Data.SqlClient.SqlException)
                {// if there's a SQL exception with the query, ignore it and try again at next click
                    returnList = null;
                }
            }
            return returnList;
        }

        public List<LeaderboardQueryResult> LeaderboardForJenkinsQuery(ContestList selectedContest)
        {
            List<LeaderboardQueryResult> returnList = new List<LeaderboardQueryResult>();
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // Same pattern as the teams query, calling LeaderboardForJenkinsProc with
                        // the contest Id.
                        var points = blazeDBConnectionContext.blazeDBConnection.LeaderboardForJenkinsProc(selectedContest.Id).Where(leaderboardViewRec => (leaderboardViewRec.Points > 0)).OrderByDescending(leaderboardViewRec => leaderboardViewRec.Points);
                        returnList.AddRange(points);
                    }
                }

                catch (System.Data.SqlClient.SqlException)
                {// if there's a SQL exception with the query, ignore it and try again at next click
                    returnList = null;
                }
            }
            return returnList;
        }

        #endregion add queries to test on SQL Server and from BlazeConsole.exe
    }
}
