/*
 * Provides team operations over a SQL database through LINQ to SQL: creating, renaming, deleting,
 * adopting and abandoning teams, managing member rows, and linking Jenkins server and job URLs to
 * teams. Every database access opens a fresh blazeDBConnectionContext in a using block, so the
 * only state shared between calls is the connection string. Composite operations such as
 * DeleteTeam therefore run as a series of separate round trips with no transaction around them.
 * Teams are addressed by name and resolved to an ID through GetTeam and GetTeamID before any
 * related row is touched, and SQL failures are logged and turned into -1, false, null or empty
 * lists rather than thrown. TeamMembership is a change-notifying row built per team for one user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Cryptography;
using System.Data.Linq;
using LogFileControl;
using DRAVEVIO.Commons.Jenkins;

namespace blazeDBInterface
{
    /// <summary>
    /// Team operations take a team name and a user ID (uiid) and report outcomes through return
    /// values. An ID of -1, false, or an empty or null list means the work did not happen, usually
    /// with the reason written to the log.
    /// </summary>
    public class TeamViewModel
    {
        /// <summary>
        /// Stays null when the constructor receives null; most methods test it and then return
        /// their failure value without touching the database.
        /// </summary>
        private String connectionString;
        /// <summary>
        /// Maximum team name length accepted by CreateTeam and RenameTeam; a 51-character name is
        /// refused before any query runs, while exactly 50 characters passes.
        /// </summary>
        private const int teamNameFieldLength = 50;
        /// <summary>
        /// A null argument is ignored rather than rejected, so the instance is still constructed
        /// but cannot do database work.
        /// </summary>
        public TeamViewModel(String connectionString)
        {
            if (connectionString != null)
            {
                this.connectionString = connectionString;
            }
        }

        /// <summary>
        /// Owner ID that marks a team as having no owner: AbandonTeam sets it, AdoptTeam looks for
        /// it, and GetOrphanTeamNames filters on it. Being static and constant, it is the same for
        /// every instance.
        /// </summary>
        public static int OrphanOwnerId
        {
            get { return 4; }
        }

        /// <summary>
        /// Create a team record if one with this name does not already exist
        /// </summary>
        /// <param name="teamName">name for the new team</param>
        /// <param name="uiid">ownerID for team</param>
        /// <returns>unique ID for existing or created team with given name</returns>
        public int CreateTeam(String teamName, int uiid)
        {

            // Starts at -1 so every early exit reports failure unless a lookup replaces it.
            int teamID = -1;

            // Names longer than teamNameFieldLength return -1 without any query being made.
            if (teamName.Length > teamNameFieldLength)
            {
                TeamViewErrorLog4Net.Info("Invalid length of team name supplied to CreateTeam");
                return teamID;
            }
            // An existing team with the same name is returned instead of inserting, so calling
            // CreateTeam twice with one name yields the same ID both times, and the uiid of the
            // second call is not applied as owner.
            int existingTeamId = this.GetTeamID(teamName);

            if (existingTeamId >= 0)
            {
                TeamViewErrorLog4Net.Info("Team creation attempted with name matching existing team name");

                teamID = existingTeamId;
                return teamID;
            }
            Team team = new Team { TeamName = teamName, OwnerID = uiid };

            try
            {
                // Insert and submit happen in a context that is disposed straight after, so the
                // new entity is not tracked by any later query.
                using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                {
                    BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;
                    blazeDBConnection.Teams.InsertOnSubmit(team);
                    blazeDBConnection.SubmitChanges();
                }
            }
            catch (SqlException ex)
            {
                TeamViewErrorLog4Net.Error("SQL error adding team for name:" + teamName, ex);
            }

            // The ID is read back by name through a fresh query rather than from the inserted
            // entity. This runs even after a logged SqlException, so a failed insert still returns
            // -1 unless a team of that name exists by then.
            teamID = this.GetTeamID(teamName);
            if (teamID < 0)
            {
                TeamViewErrorLog4Net.Error("Team addition failed in database update for team: " + teamName);
            }

            return teamID;
        }

        /// <summary>
        /// Resolves a name to its team ID through GetTeam, returning -1 when no team matches, the
        /// connection string is null or the query fails. Callers throughout the class test for
        /// &gt;= 0 to mean found.
        /// </summary>
        public int GetTeamID(String teamName)
        {
            int teamID = -1;

            Team team = GetTeam(teamName);
            if (team != null)
            {
                teamID = team.Id;
            }
            else
            {
                TeamViewErrorLog4Net.Info("No result found for team name matching:" + teamName);
            }

            return teamID;
        }

        /// <summary>
        /// Loads every team row in one query. On a null connection string or SqlException the
        /// result is an empty list, so an empty table and a failed query look the same to callers.
        /// </summary>
        public List<Team> GetTeamsAsList()
        {
            List<Team> teamsAsList = new List<Team>();
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // ToList runs inside the using block so the rows are materialized before
                        // the context is disposed.
                        teamsAsList = blazeDBConnectionContext.blazeDBConnection.Teams.ToList();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error retrieving teams as list", ex);
                }
            }
            return teamsAsList;
        }

        /// <summary>
        /// Returns the names of teams whose OwnerID equals OrphanOwnerId, which are the teams
        /// AdoptTeam will accept.
        /// </summary>
        public List<String> GetOrphanTeamNames()
        {
            List<Team> teamsAsList = null;

            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // All teams are loaded here and the orphan filter is applied afterwards in
                        // memory with LINQ to Objects.
                        teamsAsList = blazeDBConnectionContext.blazeDBConnection.Teams.ToList();  //all teams
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error retrieving team names", ex);
                }
            }
            // teamsAsList stays null after a failure, and the branch below turns that into an
            // empty list so callers never receive null.
            List<string> teamNames = null;
            if (teamsAsList != null)
            {
                // teams owned by orphan account
                teamNames = teamsAsList.Where(t => t.OwnerID == OrphanOwnerId).Select(t => t.TeamName).ToList();  
            }
            else
            {
                teamNames = new List<string>();
            }
            return teamNames;
        }

        /// <summary>
        /// Returns the first team whose name equals teamName, or null when none matches, the
        /// connection string is null or the query fails.
        /// </summary>
        private Team GetTeam(String teamName)
        {
            Team team = null;
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;

                        // FirstOrDefault returns a single team, or null, even if several rows
                        // carry the same name.
                        team = blazeDBConnection.Teams.FirstOrDefault(n => n.TeamName == teamName);
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error querying for team matching team name:" + teamName, ex);
                }
            }
            return team;
        }
        /// <summary>
        /// Only the owner can rename. The new name may have up to 50 characters, as in CreateTeam.
        /// Nothing checks that the new name is unused, and lookups by name elsewhere take the first
        /// match.
        /// </summary>
        public bool RenameTeam(String currentTeamName, int uiid, String newName)
        {
            bool renamingSucceeded = false;
            // All inputs are validated together, so a null name, a missing connection string or a
            // new name over 50 characters take the same else branch and log the same message.
            if (connectionString != null && newName != null && currentTeamName != null && newName.Length <= teamNameFieldLength)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;

                        // Matching on both name and owner sends a non-owner's call into the
                        // not-found branch, with no distinction between a missing team and a team
                        // owned by someone else.
                        Team team = blazeDBConnection.Teams.FirstOrDefault(t => t.TeamName == currentTeamName && t.OwnerID == uiid);
                        if (team != null)
                        {
                            team.TeamName = newName;
                            // The entity was loaded by this same context, so changing TeamName and
                            // submitting issues an update through change tracking.
                            blazeDBConnection.SubmitChanges();
                            renamingSucceeded = true;
                        }
                        else
                        {
                            TeamViewErrorLog4Net.Info("Attempted to rename team but team owned by this userID not found for existing name ");
                        }
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error updating name for team matching team name:" + currentTeamName, ex);
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("attempt to rename team with invalid new or existing name");
            }
            return renamingSucceeded;
        }

        /// <summary>
        /// Gives an orphaned team to uiid. Only a team currently owned by OrphanOwnerId qualifies;
        /// a team owned by any other user, including uiid itself, returns false.
        /// </summary>
        public bool AdoptTeam(String teamName, int uiid)
        {
            bool adoptingSucceeded = false;
            if (connectionString != null && teamName != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;

                        // Both the owner and the name conditions are evaluated in the database, so
                        // an owned team with that name is never loaded.
                        Team team = blazeDBConnection.Teams.FirstOrDefault(t => t.OwnerID == OrphanOwnerId && teamName.Equals(t.TeamName));
                        if (team != null)
                        {
                            team.OwnerID = uiid;
                            blazeDBConnection.SubmitChanges();
                            adoptingSucceeded = true;
                        }
                        else
                        {
                            TeamViewErrorLog4Net.Info("Attempted to adopt team but team with given name not an orphan");
                         }
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error adopting team " + teamName, ex);
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Attempt to adopt team with invalid name");
            }
            return adoptingSucceeded;
        }
        /// <summary>
        /// Reverse of AdoptTeam: only the current owner can release a team, after which it appears
        /// in GetOrphanTeamNames and can be adopted by any user.
        /// </summary>
        public bool AbandonTeam(String teamName, int uiid)
        {
            bool abandoningSucceeded = false;
            if (connectionString != null && teamName != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;

                        Team team = blazeDBConnection.Teams.FirstOrDefault(t => t.OwnerID == uiid && teamName.Equals(t.TeamName));
                        if (team != null)
                        {
                            // Ownership passes to OrphanOwnerId; membership rows are left
                            // unchanged.
                            team.OwnerID = OrphanOwnerId;
                            blazeDBConnection.SubmitChanges();
                            abandoningSucceeded = true;
                        }
                        else
                        {
                            TeamViewErrorLog4Net.Info("Attempted to abandon team but team with given name not owned by user");
                         }
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error abandoning team " + teamName, ex);
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Attempt to abandon team with invalid name");
            }
            return abandoningSucceeded;
        }

        /// <summary>
        /// Deletes a team in three stages: confirm the caller owns it, remove every member row
        /// through LeaveTeam, then delete the team row only if no members remain. Each stage opens
        /// its own context.
        /// </summary>
        public bool DeleteTeam(String teamName, int uiid)
        {
            bool deletingSucceeded = false;
            Team team = GetTeam(teamName);
            // A missing team and a caller who is not the owner both land in the final else branch
            // with the same log message.
            if (team != null && team.OwnerID.Equals(uiid))
            {
                // Members are removed one at a time; a failure for one member is logged by
                // LeaveTeam and the loop continues, leaving the recount below to catch it.
                List<int> membersOfTeam = GetTeamMembers(teamName);
                if (membersOfTeam != null)
                {
                    foreach (int member in membersOfTeam)
                    {
                        LeaveTeam(teamName, member);
                    }
                }
                // The member list is queried again so that any member LeaveTeam failed to remove
                // blocks the delete. Example: three members, one removal fails, the recount is 1,
                // and the method logs and returns false.
                List<int> remainingMembersOfTeam = GetTeamMembers(teamName);
                // A null recount, which GetTeamMembers returns after a SqlException, is accepted
                // here the same way as an empty list.
                if (connectionString != null && (remainingMembersOfTeam == null || remainingMembersOfTeam.Count == 0))
                {
                    try
                    {
                        using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                        {
                            BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;
                            if (team != null)
                            {
                                // The team is fetched again because the instance from GetTeam
                                // belongs to a disposed context, and DeleteOnSubmit needs an
                                // entity tracked by the context doing the delete. The owner is
                                // checked a second time in this query.
                                Team selTeam = blazeDBConnection.Teams.FirstOrDefault(t => t.TeamName == teamName
                                    && t.OwnerID == uiid);
                                if (selTeam != null)
                                {
                                    blazeDBConnection.Teams.DeleteOnSubmit(selTeam);
                                    blazeDBConnection.SubmitChanges();
                                    deletingSucceeded = true;
                                }
                            }
                            else
                            {
                                TeamViewErrorLog4Net.Info("attempt to delete team with name " + teamName + " by user " + uiid.ToString());
                            }
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        TeamViewErrorLog4Net.Error("Error deleting team matching team name:" + teamName + " by user " + uiid.ToString(), ex);
                    }
                }
                else
                {
                    TeamViewErrorLog4Net.Info("not all team members removed when deleting team " + teamName + " by user " + uiid.ToString());
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("attempt to delete team with name " + teamName + " by user who is not owner " + uiid.ToString());
            }

            return deletingSucceeded;
        }

        /// <summary>
        /// Remove the association of a Jenkins Server from the supplied team
        /// </summary>
        /// <param name="serverUrl">url of Jenkins server</param>
        /// <param name="teamName">team to remove the server association</param>
        /// <returns></returns>
        public bool DeleteJenkinsServerForTeam(String serverUrl, String teamName)
        {
            bool deleteSucceeded = false;

            // The team name is resolved first; an unknown team logs and returns false without
            // opening a second context.
            int teamId = GetTeamID(teamName);
            if (teamId >= 0)
            {
                if (connectionString != null)
                {
                    try
                    {
                        using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                        {
                            BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;

                            JenkinsServerForTeam jenServ =
                                blazeDBConnection.JenkinsServerForTeams.FirstOrDefault(s => s.TeamId == teamId && s.Url.Equals(serverUrl));
                            // When no association matches, false is returned without a log entry.
                            // Only the first row with that TeamId and Url is deleted per call.
                            if (jenServ != null)
                            {
                                blazeDBConnection.JenkinsServerForTeams.DeleteOnSubmit(jenServ);
                                blazeDBConnection.SubmitChanges();
                                deleteSucceeded = true;
                            }
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        TeamViewErrorLog4Net.Error("SQL error deleting Jenkins server for team " + teamName, ex);
                    }
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Attempted to delete Jenkins server for a team not found in team table");
            }
            return deleteSucceeded;
        }

        /// <summary>
        /// Remove the association of a Jenkins Job from the supplied team
        /// </summary>
        /// <param name="jobUrl">url of Jenkins job</param>
        /// <param name="teamName">team to remove the job association</param>
        /// <returns></returns>
        public bool DeleteJenkinsJobForTeam(String jobUrl, String teamName)
        {
            bool deleteSucceeded = false;

            // Same sequence as DeleteJenkinsServerForTeam, applied to job associations: resolve
            // the team, remove the first row with the matching URL, and return whether a row was
            // deleted.
            int teamId = GetTeamID(teamName);
            if (teamId >= 0)
            {
                if (connectionString != null)
                {
                    try
                    {
                        using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                        {
                            BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;

                            JenkinsJobForTeam jenJob =
                                blazeDBConnection.JenkinsJobForTeams.FirstOrDefault(j => j.TeamId == teamId && j.Url.Equals(jobUrl));
                            if (jenJob != null)
                            {
                                blazeDBConnection.JenkinsJobForTeams.DeleteOnSubmit(jenJob);
                                blazeDBConnection.SubmitChanges();
                                deleteSucceeded = true;
                            }
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        TeamViewErrorLog4Net.Error("Error deleting Jenkins job for team " + teamName, ex);
                    }
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Attempted to delete Jenkins job for a team not found in team table");
            }
            return deleteSucceeded;
        }

        /// <summary>
        /// Each access creates a new Log4NetWrapper and calls SetupLog("Blaze") before returning
        /// it, so every log call in this class repeats that setup; no instance is kept.
        /// </summary>
        private static Log4NetWrapper TeamViewErrorLog4Net
        {
            get
            {
                Log4NetWrapper teamViewErrorLog4Net = new Log4NetWrapper();
                teamViewErrorLog4Net.SetupLog("Blaze");
                return teamViewErrorLog4Net;
            }
        }

        /// <summary>
        /// Joining a team the user already belongs to counts as success. If the member lookup fails
        /// and returns null, the join fails.
        /// </summary>
        public bool JoinTeam(String teamName, int uiid)
        {
            bool joinSucceeded = false;
            // An unknown team ends the call with false before the member list is read.
            int existingTeamID = this.GetTeamID(teamName);
            if (existingTeamID < 0)
            {
                TeamViewErrorLog4Net.Info("Team attempted to join not found in team table");
            }
            else
            {
                // GetTeamMembers resolves the name to an ID again with its own query, so a join
                // makes at least three round trips before the insert.
                List<int> membersOfTeam = GetTeamMembers(teamName);
                if (membersOfTeam == null)
                {
                    // GetTeamMembers has logged the SQL error
                }
                else if (membersOfTeam.Contains(uiid))
                {
                    TeamViewErrorLog4Net.Info("Attempted to join team that user is already a member of");
                    joinSucceeded = true;
                }
                else
                {
                    // One TeamMembers row links the team ID to the user ID; JoinTeam, LeaveTeam
                    // and GetTeamMembers all work on these rows.
                    TeamMember teamMember = new TeamMember { TeamID = existingTeamID, UIID = uiid };
                    if (connectionString != null)
                    {
                        try
                        {
                            using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                            {
                                BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;
                                blazeDBConnection.TeamMembers.InsertOnSubmit(teamMember);
                                // joinSucceeded is set only after SubmitChanges returns, so a
                                // SqlException during the insert leaves it false.
                                blazeDBConnection.SubmitChanges();
                                joinSucceeded = true;
                            }
                        }
                        catch (System.Data.SqlClient.SqlException ex)
                        {
                            TeamViewErrorLog4Net.Error("SQL error adding team member for team:" + teamName, ex);
                        }
                    }
                }
            }
            return joinSucceeded;
        }

        /// <summary>
        /// List of strings of Jenkins server URLs for the supplied team
        /// </summary>
        /// <param name="teamName">team to query for Jenkins servers</param>
        /// <returns></returns>
        public List<String> GetJenkinsServerUrlsForTeam(String teamName)
        {
            List<JenkinsServerForTeam> serverTeams = null;

            int teamId = GetTeamID(teamName);
            // Both conditions gate the query; for an unknown team or a null connection string
            // serverTeams stays null and the method returns an empty list.
            if ((teamId >= 0) && (connectionString != null))
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {

                        // Every server association row is loaded; the filter on teamId is applied
                        // in memory below.
                        serverTeams = blazeDBConnectionContext.blazeDBConnection.JenkinsServerForTeams.ToList();  //all server-teams
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error retrieving Jenkins server for team " + teamName, ex);
                }
            }
            // The returned list is never null: an empty list covers no associations, an unknown
            // team and a failed query alike.
            List<string> teamServerUrls = null;
            if (serverTeams != null)
            {
                teamServerUrls = serverTeams.Where(s => s.TeamId == teamId).
                    Select(s => s.Url).ToList();  //server urls for teamnames
            }
            else
            {
                teamServerUrls = new List<string>();
            }
            return teamServerUrls;
        }

        /// <summary>
        /// List of strings of Jenkins job URLs for the supplied team
        /// </summary>
        /// <param name="teamName">team to query for Jenkins server jobs</param>
        /// <returns></returns>
        public List<String> GetJenkinsSubscribedJobUrlsForTeam(String teamName)
        {
            List<JenkinsJobForTeam> jenkinsJobTeams = null;

            int teamId = GetTeamID(teamName);
            // Mirrors GetJenkinsServerUrlsForTeam for job URLs: load every job association, keep
            // the URLs whose TeamId matches, or return an empty list.
            if ((teamId >= 0) && (connectionString != null))
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        jenkinsJobTeams = blazeDBConnectionContext.blazeDBConnection.JenkinsJobForTeams.ToList();  
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("Error retrieving Jenkins jobs for team " + teamName, ex);
                }
            }
            List<string> teamJobUrls = null;
            if (jenkinsJobTeams != null)
            {
                teamJobUrls = jenkinsJobTeams.Where(j => j.TeamId == teamId).
                    Select(j => j.Url).ToList(); 
            }
            else
            {
                teamJobUrls = new List<string>();
            }
            return teamJobUrls;
        }

        /// <summary>
        /// Associate a Jenkins Server with the supplied team
        /// </summary>
        /// <param name="serverUrl">url of Jenkins server</param>
        /// <param name="teamName">team to associate server with</param>
        /// <returns></returns>
        public bool AddJenkinsServerForTeam(String serverUrl, String teamName)
        {
            bool addSucceeded = false;
            int teamID = GetTeamID(teamName);
            if (teamID >= 0)
            {
                // The row is inserted without first looking for an existing association with the
                // same URL and team; if the database accepts a repeat, DeleteJenkinsServerForTeam
                // removes one such row per call.
                JenkinsServerForTeam newForTeam = new JenkinsServerForTeam { Url = serverUrl, TeamId = teamID };
                if (connectionString != null)
                {
                    try
                    {
                        using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                        {
                            BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;
                            // addSucceeded becomes true only once SubmitChanges completes; a
                            // SqlException from the insert is logged and false is returned.
                            blazeDBConnection.JenkinsServerForTeams.InsertOnSubmit(newForTeam);
                            blazeDBConnection.SubmitChanges();
                            addSucceeded = true;
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        TeamViewErrorLog4Net.Error("SQL error adding Jenkins server for team " + teamName, ex);
                    }
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Attempted to add Jenkins server for a team not found in team table");
            }
            return addSucceeded;
        }

        /// <summary>
        /// Associate a Jenkins Job with the supplied team
        /// </summary>
        /// <param name="jobUrl">url of Jenkins job</param>
        /// <param name="teamName">team to associate job with</param>
        /// <returns></returns>
        public bool AddJenkinsJobForTeam(String jobUrl, String teamName)
        {
            bool addSucceeded = false;
            int teamID = GetTeamID(teamName);
            if (teamID >= 0)
            {
                // Same insert pattern as AddJenkinsServerForTeam, writing a job row without
                // looking for an existing one with that URL.
                JenkinsJobForTeam newForTeam = new JenkinsJobForTeam { Url = jobUrl, TeamId = teamID };
                if (connectionString != null)
                {
                    try
                    {
                        using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                        {
                            BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;
                            blazeDBConnection.JenkinsJobForTeams.InsertOnSubmit(newForTeam);
                            blazeDBConnection.SubmitChanges();
                            addSucceeded = true;
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        TeamViewErrorLog4Net.Error("SQL error adding Jenkins job for team " + teamName, ex);
                    }
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Attempted to add Jenkins job for a team not found in team table");
            }
            return addSucceeded;
        }

        /// <summary>
        /// Returns the user IDs in TeamMembers for the named team. The result is null when the
        /// connection string is null or the query throws, and an empty list when no rows match;
        /// JoinTeam fails on null, while DeleteTeam treats null like empty.
        /// </summary>
        public List<int> GetTeamMembers(string teamName)
        {
            List<int> uiidsForTeamMembers = null;

            int existingTeamID = this.GetTeamID(teamName);

            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // Where and Select are translated into one SQL query returning only the
                        // UIID column, materialized by ToList before the context is disposed.
                        uiidsForTeamMembers =
                            blazeDBConnectionContext.blazeDBConnection.TeamMembers.Where(teamMemberRecs =>
                                teamMemberRecs.TeamID.Equals(existingTeamID)).Select(teamMemberRecs
                                    => teamMemberRecs.UIID).ToList();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    TeamViewErrorLog4Net.Error("SQL error adding team member for team:" + teamName, ex);
                }
            }
            return uiidsForTeamMembers;
        }

        /// <summary>
        /// Builds one TeamMembership per team in the database, recording whether uiid is a member
        /// and whether it is the owner. The two flags are independent, so an owner who never joined
        /// shows IsOwner true and IsMember false.
        /// </summary>
        public List<TeamMembership> GetTeamsWithMembershipForUser(int uiid)
        {
            List<TeamMembership> teamMemberships = new List<TeamMembership>();
            // GetTeamsAsList yields an empty list on failure, giving an empty result rather than
            // null. Each iteration calls GetTeamMembers, which makes its own name lookup and
            // member query.
            foreach (Team team in GetTeamsAsList())
            {
                // A failed member query (null) shows the team without the user as a member.
                List<int> uiidsForTeamMembers = new List<int>(GetTeamMembers(team.TeamName) ?? new List<int>());
                // The object initializer goes through each property setter; no handler is attached
                // yet, so no event reaches anyone.
                TeamMembership teamMembership = new TeamMembership
                {
                    TeamName = team.TeamName, IsMember = uiidsForTeamMembers.Contains(uiid), 
                    IsOwner = team.OwnerID.Equals(uiid)
                };
                teamMemberships.Add(teamMembership);
            }
            return teamMemberships;
        }

        /// <summary>
        /// Removes the member row for uiid from the named team. Returns false when the team is
        /// unknown, the user is not a member, the connection string is null or the delete throws.
        /// </summary>
        public bool LeaveTeam(String teamName, int uiid)
        {
            bool leaveSucceeded = false;
            int existingTeamID = this.GetTeamID(teamName);
            if (existingTeamID >= 0)
            {
                if (connectionString != null)
                {
                    try
                    {
                        using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                        {
                            BlazeDBDataContext blazeDBConnection = blazeDBConnectionContext.blazeDBConnection;
                            // Only the first row for this team and user is removed; lookup and
                            // delete share one context so the entity is tracked for
                            // DeleteOnSubmit.
                            TeamMember teamMemberToRemove =
                                blazeDBConnection.TeamMembers.FirstOrDefault(tm => tm.TeamID == existingTeamID 
                                    && tm.UIID == uiid);
                            if (teamMemberToRemove != null)
                            {
                                blazeDBConnection.TeamMembers.DeleteOnSubmit(teamMemberToRemove);
                                blazeDBConnection.SubmitChanges();
                                leaveSucceeded = true;
                            }
                            else
                            {
                                TeamViewErrorLog4Net.Info("Member not found when attempting to leave " + teamName
                                    + " by user " + uiid.ToString());
                            }
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        TeamViewErrorLog4Net.Error("SQL error leaving:" + teamName + " by user " + uiid.ToString(), ex);
                    }
                }
            }
            else
            {
                TeamViewErrorLog4Net.Info("Team not found when attempt to leave team with name" + teamName);
            }
            return leaveSucceeded;
        }

    }

    /// <summary>
    /// Defines a view model for teams and membership for a user
    /// </summary>
    public class TeamMembership: INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three properties; each setter writes here and raises
        /// PropertyChanged only when the value differs.
        /// </summary>
        private String teamName;
        private bool isMember;
        private bool isOwner;

        public String TeamName
        {
            get { return teamName; }
            set
            {
                // String comparison here is by value, so assigning an equal string raises no
                // event.
                if (value != teamName)
                {
                    teamName = value;
                    this.OnPropertyChanged("TeamName");
                }
            }
        }

        public bool IsMember
        {
            get { return isMember; }
            set
            {
                if (value != isMember)
                {
                    isMember = value;
                    this.OnPropertyChanged("IsMember");
                }
            }
        }

        public bool IsOwner
        {
            get { return isOwner; }
            set
            {
                if (value != isOwner)
                {
                    isOwner = value;
                    this.OnPropertyChanged("IsOwner");
                }
            }
        }
        /// <summary>
        /// Raised with the property name after a setter changes a value, so bound views can refresh
        /// that property.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // The handler is copied to a local first so that a subscriber removed on another
            // thread between the null check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
