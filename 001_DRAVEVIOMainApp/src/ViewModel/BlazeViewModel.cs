/*
 * Loads the user identity, contest list, log-derived points and team memberships on a background
 * task, then fills the bound collections and picks a contest and team on the captured UI context.
 * Changes to SelectedContest, SelectedTeam or Nickname start a leaderboard query off the UI thread
 * that feeds four child leaderboard view models, gated by the LeaderboardRefreshTaskAvailable
 * flag. A ten-second DispatcherTimer, running only while the user-stats view is visible,
 * recomputes points from the current log file, and a new session log file triggers log aggregation
 * and upload followed by a leaderboard refresh. Team and server operations call a fresh
 * TeamViewModel and patch the local team cache on success. The constructor must run before
 * Initialize, whose continuations are all scheduled on the context that
 * TaskSchedulerSynchronizationContextSingleton captures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.Forms.MessageBox;
using DRAVEVIO.Commons.Mvvm;
using DRAVEVIO.MainApp.Properties;
using blazeDBInterface;
using Blaze.DependencyInjection;
using Blaze.State;
using EnvDTE80;
using LogFileControl;
using Microsoft.VisualStudio.Shell;
using System.Windows.Input;
using DRAVEVIO.Commons.Mvvm.Commands;
using System.Windows.Threading;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// Root view model. It owns the data objects made in SetupDataLayer and the content view models
    /// made in SetupChildViewModels, and it holds the state that links the selected contest and
    /// team to the leaderboards.
    /// </summary>
    public class BlazeViewModel : DRAVEVIO.Commons.Mvvm.ViewModel
    {
        private UserIdentityViewModel _userIdentity;
        /// <summary>
        /// Contest list source. Initialize, the points updates and the log aggregation all read its
        /// contestListData, so InitializeDataObjects must have initialized it before any of them
        /// run.
        /// </summary>
        private ContestListViewModel _clvm;
        /// <summary>
        /// Computes points from log files. InitializeDataObjects sets its data sources, and after
        /// that UpdatePointsForCurrentFile and the session-log handler use it from background
        /// tasks.
        /// </summary>
        private LogViewPoints logPointsViewObj;
        /// <summary>
        /// Team data object that InitializeDataObjects uses to load memberships; the public team
        /// methods below build their own local instance instead.
        /// </summary>
        private TeamViewModel tvm;
        /// <summary>
        /// Resolved once in the constructor before SetupDataLayer runs, because every data object
        /// created there receives it.
        /// </summary>
        private string _DBConnectionStr;
        /// <summary>
        /// Backing field for IsUserStatsViewVisible, whose setter starts and stops the points
        /// timer.
        /// </summary>
        bool isUserStatsViewVisible;
        /// <summary>
        /// Raised at the end of Initialize's UI continuation, after contests, teams, the first
        /// leaderboard request and the first content view are in place.
        /// </summary>
        public event EventHandler Initialized;
        /// <summary>
        /// Drives periodic points updates. It runs only while the user-stats view is visible and is
        /// paused during log aggregation.
        /// </summary>
        private DispatcherTimer pointsUpdateTimer;

        /// <summary>
        /// Resolves the connection string first, because SetupDataLayer hands it to each data
        /// object. Loading the actual data is left to Initialize.
        /// </summary>
        public BlazeViewModel()
        {
            connectionStrings cs = connectionStrings.Instance;
            cs.Initialize(Settings.Default.DBConnectionConfig);
            _DBConnectionStr = cs.GetConnectionString();

            SetupDataLayer();

            SetupChildViewModels();

            pointsUpdateTimer = new DispatcherTimer();
            // Hours, minutes, seconds: one tick every 10 seconds.
            pointsUpdateTimer.Interval = new TimeSpan(0, 0, 10);
            // Only wired up here; nothing starts the timer until IsUserStatsViewVisible becomes
            // true.
            pointsUpdateTimer.Tick += new EventHandler(pointsUpdateTimer_Tick);

            // Both collections start empty. Initialize adds items to these same instances rather
            // than replacing them, so bindings made before initialization stay attached.
            Contests = new ObservableCollection<ContestList>();

            TeamListWithMembershipFlag = new ObservableMemberCollection<TeamMembership>();

        }

        /// <summary>
        /// Chooses SelectedContest once Contests is filled. With exactly one contest, the contest
        /// list's current contest is used. Otherwise the saved option name is matched against each
        /// contest. A match that fails IsValidContest is swapped for the current contest, and with
        /// no saved name or no match the current contest is used as well. With zero contests the
        /// else branch runs and the current contest is used. Example: contests A and B, saved
        /// option B, B valid, so B is selected; B invalid, so the current contest is selected.
        /// </summary>
        void SelectContest(IOptions options)
        {
            if (1 == Contests.Count)
            {
                this.SelectedContest = _clvm.GetCurrentContest();
            }
            else
            {
                if (!String.IsNullOrEmpty(options.SelectedContest))
                {
                    foreach (ContestList cl in Contests)
                    {
                        if (cl.Contest.Equals(options.SelectedContest))
                        {
                            this.SelectedContest = cl;
                            if (!_clvm.IsValidContest(this.SelectedContest))
                            {
                                this.SelectedContest = _clvm.GetCurrentContest();
                            }
                            break;
                        }
                    }
                }
                // Check for a null (empty) SelectedContest before it is used by the application
                if (null == this.SelectedContest)
                {
                    this.SelectedContest = _clvm.GetCurrentContest();
                }
            }
        }

        /// <summary>
        /// Chooses SelectedTeam from TeamListWithMembershipFlag, with the first listed team as the
        /// default. If the user has a real id and is not a member of that first team, they are
        /// joined to it and it stays selected. Otherwise a saved option naming a team the user
        /// belongs to replaces the default. Example: list [Red not joined, Blue joined], saved
        /// Blue, real user: the user joins Red and Red is selected. With an empty list SelectedTeam
        /// becomes the empty string, not null.
        /// </summary>
        void SelectTeam(IOptions options)
        {
            string ostensibleTeamName = string.Empty;

            if (TeamListWithMembershipFlag.Count > 0)
            {
                TeamMembership tmFirst = TeamListWithMembershipFlag.First();
                ostensibleTeamName = tmFirst.TeamName;

                // DefaultId marks a user without an established identity. Such a user skips the
                // join and falls through to the saved-option match.
                if (!tmFirst.IsMember && (_userIdentity.GetUserIdentityID() != UserIdentityViewModel.DefaultId))
                {
                    JoinTeam(tmFirst.TeamName);
                }
                else if (!String.IsNullOrEmpty(options.SelectedTeam))
                {
                    foreach (TeamMembership tm in TeamListWithMembershipFlag)
                    {
                        if (tm.TeamName.Equals(options.SelectedTeam) && tm.IsMember)
                        {
                            ostensibleTeamName = tm.TeamName;
                            break;
                        }
                    }
                }
            }

            SelectedTeam = ostensibleTeamName;
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so that a handler removed between
        /// the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        void OnInitialized()
        {
            EventHandler handler = this.Initialized;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
        }

        /// <summary>
        /// Runs InitializeDataObjects off the UI thread, then continues on the captured context to
        /// fill the collections, choose a contest and team, start the first leaderboard refresh and
        /// subscribe to change events. This object's own PropertyChanged is subscribed only after
        /// the selections are made, so the initial SelectedContest and SelectedTeam assignments do
        /// not each start a separate refresh.
        /// </summary>
        public void Initialize()
        {
            // ContinueWith reads CurrentContext when it is called below, so the context has to be
            // set up before that.
            TaskSchedulerSynchronizationContextSingleton.InitializeCurrentContext();

            Task.Factory.StartNew(() => InitializeDataObjects(_userIdentity, _clvm, logPointsViewObj, tvm))
                .ContinueWith(t =>
            {
                // The options hold the saved contest and team names that the two Select methods
                // use.
                IOptions options = ServiceLocator.Resolve<IOptions>();
                foreach (ContestList cl in _clvm.contestListData)
                {
                    Contests.Add(cl);
                }
                SelectContest(options);

                // If InitializeDataObjects threw, reading t.Result rethrows here. The rest of this
                // continuation, including OnInitialized, then does not run, although Contests has
                // already been filled.
                foreach (TeamMembership tm in t.Result)
                {
                    TeamListWithMembershipFlag.Add(tm);
                }
                SelectTeam(options);

                // Set true first because UpdateLeaderboards does nothing while the flag is false.
                LeaderboardRefreshTaskAvailable = true;
                UpdateLeaderboards();

                PropertyChanged += this_PropertyChanged;
                EventRecordModel.Session.SessionLogFileCreatedEvent += UpdatePointsAndAggregateLogs_OnSessionLogFileCreatedEvent;
                // Asks ShowContentViewCommand to replace the loading view set in
                // SetupChildViewModels with the user-stats view.
                ShowContentViewCommand.Execute(userStatsViewModel);
                OnInitialized();
            }, TaskSchedulerSynchronizationContextSingleton.CurrentContext);
        }

        /// <summary>
        /// Background half of Initialize. It builds a userGUID from the log directory and uses its
        /// string form as the uuid for the user identity. It then loads the contest list from the
        /// database and the persistent-file setting, points the log-points object at those
        /// contests, and, for a user with a real id, returns the teams with their membership flags.
        /// For a user still at DefaultId the list is empty, so SelectTeam leaves the team as the
        /// empty string.
        /// </summary>
        private List<TeamMembership> InitializeDataObjects(UserIdentityViewModel uivm, ContestListViewModel clvm, LogViewPoints logVPointsObj, TeamViewModel tvm)
        {
            userGUID idgen = new userGUID(BlazeFileLoggerFactory.LogDirectoryPath);
            idgen.Initialize(BlazeFileLoggerFactory.LogDirectoryPath);
            string uuid = idgen.ToString();
            // Both identity calls get the same uuid; GetUserIdentityID afterwards decides whether
            // team data is loaded.
            uivm.Initialize(uuid);
            uivm.DoQueryToSetEstablishedUserIdentity(uuid);

            clvm.Initialize(_DBConnectionStr, Settings.Default.ContestListPersistentFile);
            // Needs contestListData, so it has to come after clvm.Initialize.
            logVPointsObj.InitializeDataSources(clvm.contestListData, _DBConnectionStr, uivm);

            List<TeamMembership> tml = new List<TeamMembership>();
            int userIdentityID = uivm.GetUserIdentityID();
            if (UserIdentityViewModel.DefaultId != userIdentityID)
            {
                tml.AddRange(tvm.GetTeamsWithMembershipForUser(userIdentityID));
            }
            return tml; 
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification. Initialize instead adds to
        /// the existing instance, which reports its own changes.
        /// </summary>
        public ObservableCollection<ContestList> Contests
        { 
            get
            {
                return _contests;
            }
            set
            {
                if (value != _contests)
                {
                    _contests = value;
                    OnPropertyChanged("Contests");
                }
            }
        }

        private ObservableCollection<ContestList> _contests;

        /// <summary>
        /// Set by SelectContest and by the view. Once Initialize has subscribed, each change
        /// refreshes points and leaderboards through this_PropertyChanged. The comparison is by
        /// reference, so assigning the same object raises nothing.
        /// </summary>
        public ContestList SelectedContest 
        {
            get
            {
                return _selectedContest;
            }
            set
            {
                if (value != _selectedContest)
                {
                    _selectedContest = value;
                    OnPropertyChanged("SelectedContest");
                }
            }
        }

        private ContestList _selectedContest;

        /// <summary>
        /// Compared by string value, so assigning the same name raises nothing and starts no
        /// refresh.
        /// </summary>
        public string SelectedTeam
        {
            get
            {
                return _selectedTeam;
            }
            set
            {
                if (value != _selectedTeam)
                {
                    _selectedTeam = value;
                    OnPropertyChanged("SelectedTeam");
                }
            }
        }

        private string _selectedTeam;

        string uuid;
        /// <summary>
        /// Mirrors the identity's uuid; userIdentity_PropertyChanged keeps it updated.
        /// </summary>
        public string Uuid
        {
            get
            {
                return uuid;
            }
            set
            {
                if (value != uuid)
                {
                    uuid = value;
                    OnPropertyChanged("Uuid");
                }
            }
        }

        private string _nickname;

        /// <summary>
        /// Edited by the view and mirrored from the identity object; PushNicknameToDb writes it
        /// back. After Initialize, a non-null change triggers a leaderboard refresh.
        /// </summary>
        public string Nickname
        {
            get
            {
                return _nickname;
            }
            set
            {
                if (value != _nickname)
                {
                    _nickname = value;
                    OnPropertyChanged("Nickname");
                }
            }
        }

        /// <summary>
        /// Gate for leaderboard queries. UpdateLeaderboards starts a query only while it is true
        /// and clears it for the query's duration, and the query's continuation sets it again.
        /// RefreshLeaderboardsCommand reports it as CanExecute.
        /// </summary>
        public bool LeaderboardRefreshTaskAvailable { get; set; }

        /// <summary>
        /// Copies Nickname onto the established identity and saves it through UpdateUserIdentity.
        /// SqlException and InvalidOperationException are shown in a message box instead of
        /// propagating; other exception types are not caught here.
        /// </summary>
        public void PushNicknameToDb()
        {
            try
            {
                UserIdentity ui = _userIdentity.EstablishedUserIdentity;
                ui.nickname = this.Nickname;
                _userIdentity.UpdateUserIdentity(ui);
            }
            catch (SqlException)
            {
                MessageBox.Show("Update failed due to database connection error.");
            }
            catch (InvalidOperationException)
            {
                //User identity not found in database which could be a connection problem.
                MessageBox.Show("User Identity not found in database which could be due to a connection problem. This will be fixed next time you open Visual Studio with an active network conneciton.");
            }
        }

        /// <summary>
        /// Starts one leaderboard query when the gate is open and the user has a real id, then
        /// applies the results on the UI context. Example: real user, gate open, contest C and team
        /// T selected. The gate closes, the four lists for C and T are fetched on a background
        /// task, the four child view models are updated with them, and the gate opens again.
        /// </summary>
        private void UpdateLeaderboards()
        {
            if (LeaderboardRefreshTaskAvailable && null != _userIdentity && _userIdentity.GetUserIdentityID() != UserIdentityViewModel.DefaultId)
            {
                LeaderboardRefreshTaskAvailable = false;
                var cancelSource = new CancellationTokenSource();
                // The contest and team are read before the task starts; if the selection changes
                // mid-query the results are dropped, as the refresh for the newer selection shows
                // its own.
                ContestList contest = this.SelectedContest;
                string team = this.SelectedTeam;
                // LongRunning on TaskScheduler.Default keeps the database query off the UI context
                // and hints for a dedicated thread rather than a pool thread.
                Task.Factory.StartNew(() => 
                        QueryLeaderboardsFromDB(contest, team),
                        cancelSource.Token,
                        TaskCreationOptions.LongRunning,
                        TaskScheduler.Default)
                    .ContinueWith(t =>
                    {
                        // The contest is compared by reference and the team name by value.
                        if (contest != this.SelectedContest || team != this.SelectedTeam)
                        {
                            LeaderboardRefreshTaskAvailable = true;
                            return;
                        }
                        // The tuple order is user, team, top commands, build server, matching the
                        // Tuple.Create order in QueryLeaderboardsFromDB; note that it differs
                        // from the order the lists are declared there.
                        userLeaderboardViewModel.Update(
                            this.SelectedContest.Contest, 
                            this.SelectedTeam, 
                            t.Result.Item1
                        );

                        teamLeaderboardViewModel.Update(
                                this.SelectedContest.Contest, 
                                this.TeamListWithMembershipFlag, 
                                t.Result.Item2
                        );

                        topCommandsViewModel.Update(
                                this.SelectedContest.Contest, 
                                this.SelectedTeam, 
                                t.Result.Item3
                        );

                        jenkinsLeaderboardViewModel.Update(
                                this.SelectedContest.Contest,
                                this.TeamListWithMembershipFlag,
                                t.Result.Item4
                        );

                        // If t.Result or an Update call throws, this line is not reached and the
                        // gate stays closed until a property change, the log-file handler or a new
                        // Initialize continuation sets it again.
                        LeaderboardRefreshTaskAvailable = true;
                    }, TaskSchedulerSynchronizationContextSingleton.CurrentContext);
            }
        }

        /// <summary>
        /// Runs on a background thread and reads only its arguments and the connection string. A
        /// query that returns null is replaced with a single placeholder row reading "Database
        /// connection error" with zero points, so the view shows that row instead of an empty list.
        /// The user and top-command lists need both a team and a contest. The team and fourth lists
        /// need only a contest, so with a contest but no team those two are filled and the other
        /// two stay empty.
        /// </summary>
        private Tuple<List<LeaderboardQueryResult>, List<LeaderboardQueryResult>, List<LeaderboardQueryResult>, List<LeaderboardQueryResult>> QueryLeaderboardsFromDB(ContestList selectedContest, string selectedTeam)
        {
            var vq = new LeaderboardViewsQuery(_DBConnectionStr);
            var userLeaderboardContent = new List<LeaderboardQueryResult>();
            var topCommandReelContent = new List<LeaderboardQueryResult>();
            var teamLeaderboardContent = new List<LeaderboardQueryResult>();
            var jenkinsLeaderboardContent = new List<LeaderboardQueryResult>();

            if (null != vq)
            {
                if (null != selectedTeam && null != selectedContest)
                {
                    var ulbc = vq.LeaderboardForTeamAndContestQuery(selectedTeam, selectedContest);
                    if (null != ulbc)
                    {
                        userLeaderboardContent.AddRange(ulbc);
                    }
                    else
                    {
                        userLeaderboardContent.Add(new LeaderboardQueryResult { nickname = "Database connection error", Points = 0 });
                    }

                    var tcrc = vq.TopCommandsForLeadersQuery(selectedTeam, selectedContest);
                    if (null != tcrc)
                    {
                        topCommandReelContent.AddRange(tcrc);
                    }
                    else
                    {
                        topCommandReelContent.Add(new LeaderboardQueryResult { nickname = "Database connection error", Points = 0 });
                    }
                }

                if (null != selectedContest)
                {
                    var tlbc = vq.LeaderboardForTeamsQuery(selectedContest);
                    if (null != tlbc)
                    {
                        teamLeaderboardContent.AddRange(tlbc);
                    }
                    else
                    {
                        teamLeaderboardContent.Add(new LeaderboardQueryResult { nickname = "Database connection error", Points = 0 });
                    }

                    var jlbc = vq.LeaderboardForJenkinsQuery(selectedContest);
                    if (null != jlbc)
                    {
                        jenkinsLeaderboardContent.AddRange(jlbc);
                    }
                    else
                    {
                        jenkinsLeaderboardContent.Add(new LeaderboardQueryResult { nickname = "Database connection error", Points = 0 });
                    }
                }
            }

            return Tuple.Create(userLeaderboardContent, teamLeaderboardContent, topCommandReelContent, jenkinsLeaderboardContent);
        }

        /// <summary>
        /// Recomputes points from the current session log file on a background task, then pushes
        /// the selected-contest and all-contest totals into the user-stats view on the UI context.
        /// While an update is still running, further calls are dropped rather than queued, so timer
        /// ticks during a slow update are skipped.
        /// </summary>
        private void UpdatePointsForCurrentFile()
        {
            // Read once so that the null check and the background work use the same path.
            string currentLogFilePath = BlazeFileLoggerFactory.blazeLogFileName;
            if (null != logPointsViewObj && !updatePointsCurrentlyRunning && null != currentLogFilePath)
            {
                updatePointsCurrentlyRunning = true;
                Task.Factory.StartNew( () => 
                        logPointsViewObj.UpdatePointsIfLogFileModified(currentLogFilePath, _clvm.contestListData) 
                    ).ContinueWith(t => 
                    {
                        // The continuation has no completion condition and never reads t.Result,
                        // so it runs even when the update threw. SelectedContest and Contests are
                        // read here, when the work finishes, not when it started.
                        userStatsViewModel.Update(
                            logPointsViewObj.GetPoints(SelectedContest),
                            logPointsViewObj.GetPointsAllContests(Contests.ToList())
                        );
                        updatePointsCurrentlyRunning = false;
                    }, TaskSchedulerSynchronizationContextSingleton.CurrentContext);
            }
        }

        /// <summary>
        /// Set before the task starts and cleared in its continuation, which runs on the captured
        /// context.
        /// </summary>
        bool updatePointsCurrentlyRunning;

        /// <summary>
        /// Copies the identity's nickname or uuid into this object's own properties when the
        /// identity object reports a change; other property names are ignored. Once Initialize has
        /// subscribed, a copied nickname re-enters this_PropertyChanged and refreshes the
        /// leaderboards.
        /// </summary>
        private void userIdentity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Nickname"))
            {
                Nickname = _userIdentity.EstablishedUserIdentity.nickname;
            }
            else if (e.PropertyName.Equals("Uuid"))
            {
                Uuid = _userIdentity.EstablishedUserIdentity.uuid;
            }
        }

        /// <summary>
        /// Subscribed only at the end of Initialize. Each branch opens the gate before calling
        /// UpdateLeaderboards, so a new selection starts a query even while an older one is still
        /// running; the older query's continuation then drops its results through the selection
        /// check. A contest change also refreshes points, because the totals shown depend on the
        /// selected contest.
        /// </summary>
        private void this_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedContest") && null != SelectedContest)
            {
                UpdatePointsForCurrentFile();
                LeaderboardRefreshTaskAvailable = true;
                UpdateLeaderboards();
            }
            else if (e.PropertyName.Equals("SelectedTeam") && null != SelectedTeam)
            {
                LeaderboardRefreshTaskAvailable = true;
                UpdateLeaderboards();
            }
            else if (e.PropertyName.Equals("Nickname") && null != Nickname)
            {
                LeaderboardRefreshTaskAvailable = true;
                UpdateLeaderboards();
            }
        }

        /// <summary>
        /// Handles a new session log file. It closes the leaderboard gate and pauses the points
        /// timer, then on a background task aggregates the log into points, uploads logs and
        /// recomputes points for the data sources, one after another. The continuation never reads
        /// t.Result, so even if that work threw, it restarts the timer only if the timer had been
        /// running, reopens the gate and refreshes the leaderboards.
        /// </summary>
        private void UpdatePointsAndAggregateLogs_OnSessionLogFileCreatedEvent(Object sender, EventArgs e)
        {
            // Turn off updates in the UI
            LeaderboardRefreshTaskAvailable = false;
            // Remembered so that a timer stopped because the stats view is hidden is not restarted
            // afterwards.
            bool pointsUpdateTimerWasRunning = pointsUpdateTimer.IsEnabled;
            pointsUpdateTimer.Stop();

            // Kick off the updates in the background
            Task.Factory.StartNew(
                state => 
                {
                    // Reads the same contest list and identity objects that the UI context uses,
                    // from a background thread.
                    logPointsViewObj.UpdatePointsAndAggregateLogs(BlazeFileLoggerFactory.blazeLogFileName, _clvm.contestListData, _userIdentity, _DBConnectionStr);
                    DataSourceControl.UploadLogsForDataSources(_DBConnectionStr);
                    DataSourceControl.UpdatePointsForDataSources(_DBConnectionStr, _clvm.contestListData);
                },
                TaskCreationOptions.LongRunning
            ).ContinueWith(
                t =>
                {
                    if (pointsUpdateTimerWasRunning)
                    {
                        pointsUpdateTimer.Start();
                    }
                    LeaderboardRefreshTaskAvailable = true;
                    UpdateLeaderboards();
                },
                TaskSchedulerSynchronizationContextSingleton.CurrentContext
            );
        }

        /// <summary>
        /// Local cache of the user's teams with membership and ownership flags. Initialize fills
        /// it, and the team methods below patch it after each successful database call so the UI
        /// changes without a reload. The team and fourth leaderboards also receive it in
        /// UpdateLeaderboards.
        /// </summary>
        public ObservableMemberCollection<TeamMembership> TeamListWithMembershipFlag
        {
            get
            {
                return _teamListWithMembershipFlag;
            }
            set
            {
                if (value != _teamListWithMembershipFlag)
                {
                    _teamListWithMembershipFlag = value;
                    OnPropertyChanged("TeamListWithMembershipFlag");
                }
            }
        }

        private ObservableMemberCollection<TeamMembership> _teamListWithMembershipFlag;

        /// <summary>
        /// Creates the team in the database for a user with a real id; a positive value from
        /// CreateTeam counts as success. On success the team is cached as owned but not joined, so
        /// becoming a member needs a separate JoinTeam. For a DefaultId user it returns false
        /// without calling CreateTeam.
        /// </summary>
        public bool AddTeam(string teamName)
        {
            bool result = false;
            // The local tvm hides the field of the same name; each team method builds its own
            // TeamViewModel from the connection string.
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int userIdentityID = _userIdentity.GetUserIdentityID();
            if (null != tvm && UserIdentityViewModel.DefaultId != userIdentityID)
            {
                result = tvm.CreateTeam(teamName, userIdentityID) > 0;
                if (result && null != TeamListWithMembershipFlag)
                {
                    //Add the team to the (UI) local cache list
                    TeamMembership tm = new TeamMembership { TeamName = teamName, IsMember = false, IsOwner = true };
                    TeamListWithMembershipFlag.Add(tm);
                }
            }

            return result;
        }

        /// <summary>
        /// Renames the team in the database, then renames the cached entry. SingleOrDefault throws
        /// if the cache holds the old name more than once; a name that is not in the cache is
        /// skipped.
        /// </summary>
        public bool RenameTeam(string teamName, string newTeamName)
        {
            bool result = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int userIdentityID = _userIdentity.GetUserIdentityID();
            if (null != tvm && UserIdentityViewModel.DefaultId != userIdentityID)
            {
                result = tvm.RenameTeam(teamName, _userIdentity.GetUserIdentityID(), newTeamName);
                if (result && null != TeamListWithMembershipFlag)
                {
                    //Rename the team in the (UI) local cache list
                    var tm = TeamListWithMembershipFlag.SingleOrDefault(ctm => ctm.TeamName == teamName);
                    if (null != tm)
                    {
                        tm.TeamName = newTeamName;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Makes the user owner of the named team in the database and flags the cached entry as
        /// owned. Ownership is separate from membership here: IsMember is left as it was.
        /// </summary>
        public bool AdoptTeam(string teamName)
        {
            bool result = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int userIdentityID = _userIdentity.GetUserIdentityID();
            if (null != tvm && userIdentityID != UserIdentityViewModel.DefaultId)
            {
                result = tvm.AdoptTeam(teamName, userIdentityID);
                if (result && null != TeamListWithMembershipFlag)
                {
                    //Mark the team as owned in the (UI) local cache list
                    var tm = TeamListWithMembershipFlag.SingleOrDefault(ctm => teamName.Equals(ctm.TeamName));
                    if (null != tm)
                    {
                        tm.IsOwner = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reverse of AdoptTeam: drops ownership in the database and clears IsOwner in the cache,
        /// leaving IsMember unchanged.
        /// </summary>
        public bool AbandonTeam(string teamName)
        {
            bool result = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int userIdentityID = _userIdentity.GetUserIdentityID();
            if (null != tvm && userIdentityID != UserIdentityViewModel.DefaultId)
            {
                result = tvm.AbandonTeam(teamName, userIdentityID);
                if (result && null != TeamListWithMembershipFlag)
                {
                    //Mark the team as not owned in the (UI) local cache list
                    var tm = TeamListWithMembershipFlag.SingleOrDefault(ctm => teamName.Equals(ctm.TeamName));
                    if (null != tm)
                    {
                        tm.IsOwner = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the user to the team in the database and marks the cached entry as a member.
        /// SelectTeam calls this during Initialize to join the first listed team. For a DefaultId
        /// user it returns false without calling the database method.
        /// </summary>
        public bool JoinTeam(string teamName)
        {
            bool result = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int userIdentityID = _userIdentity.GetUserIdentityID();
            if (null != tvm && UserIdentityViewModel.DefaultId != userIdentityID)
            {
                result = tvm.JoinTeam(teamName, userIdentityID);
                if (result)
                {
                    //modify the (UI) local team cache list accordingly
                    var tm = TeamListWithMembershipFlag.SingleOrDefault(ctm => ctm.TeamName == teamName);
                    if (null != tm)
                    {
                        tm.IsMember = true;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Removes the user from the team in the database and clears IsMember in the cache. The
        /// entry itself stays, so the team remains in the list.
        /// </summary>
        public bool LeaveTeam(string teamName)
        {
            bool result = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int userIdentityID = _userIdentity.GetUserIdentityID();
            if (null != tvm && UserIdentityViewModel.DefaultId != userIdentityID)
            {
                result = tvm.LeaveTeam(teamName, userIdentityID);
                if (result)
                {
                    //modify the (UI) local team cache list accordingly
                    var tm = TeamListWithMembershipFlag.SingleOrDefault(ctm => ctm.TeamName == teamName);
                    if (null != tm)
                    {
                        tm.IsMember = false;
                    }
                }
            }

            return result; 
        }

        /// <summary>
        /// Passes through GetOrphanTeamNames from a fresh TeamViewModel; nothing is cached or
        /// checked against the user identity here.
        /// </summary>
        public List<string> GetOrphanTeams()
        {
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            List<string> orphanTeamNames = null;
            if (null != tvm)
            {
                orphanTeamNames = tvm.GetOrphanTeamNames();
            }
            else
            {
                orphanTeamNames = new List<string>();
            }

            return orphanTeamNames;
        }

        /// <summary>
        /// Returns -1 if no lookup is made; otherwise it returns whatever GetTeamID gives for the
        /// name.
        /// </summary>
        public int GetTeamId(string teamName)
        {
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            int teamId = -1;
            if (null != tvm)
            {
                teamId = tvm.GetTeamID(teamName);
            }
            return teamId;
        }

        /// <summary>
        /// Pass-through to a fresh TeamViewModel. Like the other server and job URL methods below,
        /// it makes no identity check and leaves the local team cache untouched.
        /// </summary>
        public bool AddJenkinsServerForTeam(string serverUrl, string teamName)
        {
            bool retVal = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            if (null != tvm)
            {
                retVal = tvm.AddJenkinsServerForTeam(serverUrl, teamName);
            }
            return retVal;
        }

        /// <summary>
        /// Pass-through; its result is the TeamViewModel call's success flag.
        /// </summary>
        public bool AddJenkinsJobForTeam(string jobUrl, string teamName)
        {
            bool retVal = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            if (null != tvm)
            {
                retVal = tvm.AddJenkinsJobForTeam(jobUrl, teamName);
            }
            return retVal;
        }

        /// <summary>
        /// Pass-through; returns false only if no call is made or the TeamViewModel call reports
        /// failure.
        /// </summary>
        public bool DeleteJenkinsServerForTeam(string serverUrl, string teamName)
        {
            bool retVal = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            if (null != tvm)
            {
                retVal = tvm.DeleteJenkinsServerForTeam(serverUrl, teamName);
            }
            return retVal;
        }

        /// <summary>
        /// Pass-through, matching DeleteJenkinsServerForTeam but for a job URL.
        /// </summary>
        public bool DeleteJenkinsJobForTeam(string jobUrl, string teamName)
        {
            bool retVal = false;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            if (null != tvm)
            {
                retVal = tvm.DeleteJenkinsJobForTeam(jobUrl, teamName);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the list from TeamViewModel for the team; the new empty list is used only if no
        /// instance is available.
        /// </summary>
        public List<string> GetJenkinsServerUrlsForTeam(string teamName)
        {
            List<string> urls = null;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            if (null != tvm)
            {
                urls = tvm.GetJenkinsServerUrlsForTeam(teamName);
            }
            else
            {
                urls = new List<string>();
            }

            return urls;
        }

        /// <summary>
        /// Same shape as GetJenkinsServerUrlsForTeam, for subscribed job URLs.
        /// </summary>
        public List<string> GetJenkinsSubscribedJobUrlsForTeam(string teamName)
        {
            List<string> urls = null;
            TeamViewModel tvm = new TeamViewModel(_DBConnectionStr);
            if (null != tvm)
            {
                urls = tvm.GetJenkinsSubscribedJobUrlsForTeam(teamName);
            }
            else
            {
                urls = new List<string>();
            }

            return urls;
        }

        /// <summary>
        /// Creates the data objects before the child view models. The identity handler is attached
        /// here, before Initialize runs, so nickname and uuid changes made during initialization
        /// already reach Nickname and Uuid.
        /// </summary>
        private void SetupDataLayer()
        {
            _userIdentity = new UserIdentityViewModel(_DBConnectionStr);
            this._userIdentity.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(userIdentity_PropertyChanged);
            _clvm = new ContestListViewModel();
            logPointsViewObj = new LogViewPoints();
            tvm = new TeamViewModel(_DBConnectionStr);
        }

        /// <summary>
        /// Builds the five content view models and one navigation item for each. Every item shares
        /// ShowContentViewCommand and passes its own view model as the parameter.
        /// UpdateLeaderboards fills the leaderboard view models later, and
        /// UpdatePointsForCurrentFile fills the stats view.
        /// </summary>
        private void SetupChildViewModels()
        {
            this.ToolbarViewModel = new ToolbarViewModel();

            // CanExecute follows LeaderboardRefreshTaskAvailable, so the command reports itself
            // unavailable while a query or log aggregation holds the gate closed.
            RefreshLeaderboardsCommand = new RelayCommand(RefreshLeaderboards, CanRefreshLeaderboards);

            userStatsViewModel = new UserStatsViewModel();
            userLeaderboardViewModel = new UserLeaderboardViewModel();
            teamLeaderboardViewModel = new TeamLeaderboardViewModel();
            topCommandsViewModel = new TopCommandListViewModel();
            jenkinsLeaderboardViewModel = new JenkinsLeaderboardViewModel();

            this.NavbarViewModel = new NavbarViewModel();
            ShowContentViewCommand = new RelayCommand(ShowContentView, CanShowContentView);

            this.NavbarViewModel.Items.Add(
                new NavbarViewModel.NavbarItemViewModel(userStatsViewModel.Name, ShowContentViewCommand, userStatsViewModel)
                );
            this.NavbarViewModel.Items.Add(
                new NavbarViewModel.NavbarItemViewModel(userLeaderboardViewModel.Name, ShowContentViewCommand, userLeaderboardViewModel)
                );
            this.NavbarViewModel.Items.Add(
                new NavbarViewModel.NavbarItemViewModel(teamLeaderboardViewModel.Name, ShowContentViewCommand, teamLeaderboardViewModel)
                );
            this.NavbarViewModel.Items.Add(
                new NavbarViewModel.NavbarItemViewModel(topCommandsViewModel.Name, ShowContentViewCommand, topCommandsViewModel)
                );
            this.NavbarViewModel.Items.Add(
                new NavbarViewModel.NavbarItemViewModel(jenkinsLeaderboardViewModel.Name, ShowContentViewCommand, jenkinsLeaderboardViewModel)
                );

            // Shows a loading view until Initialize's continuation switches to the user-stats
            // view.
            ShowContentViewCommand.Execute(new BlazeIsLoadingViewModel());
        }

        public ToolbarViewModel ToolbarViewModel
        {
            get;
            private set;
        }

        public NavbarViewModel NavbarViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// The view shown in the content area, changed through ShowContentView; assigning the same
        /// instance raises nothing.
        /// </summary>
        public ContentViewModel ContentViewModel
        {
            get { return contentViewModel; }
            private set
            {
                if (value != contentViewModel)
                {
                    contentViewModel = value;
                    OnPropertyChanged("ContentViewModel");
                }
            }
        }

        /// <summary>
        /// Casts the command parameter, so a parameter that is not a ContentViewModel throws
        /// InvalidCastException.
        /// </summary>
        private void ShowContentView(object viewModel)
        {
            ContentViewModel = (ContentViewModel)viewModel;
        }

        /// <summary>
        /// Rejects a null target and the view already shown; the comparison is by reference.
        /// </summary>
        private bool CanShowContentView(object viewModel)
        {
            return viewModel != null && ContentViewModel != viewModel;
        }

        public ICommand ShowContentViewCommand
        {
            get;
            private set;
        }

        public ICommand RefreshLeaderboardsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Manual refresh for a user with a real id: it starts a new session log file, then calls
        /// the file-created handler directly to run the same aggregation and leaderboard refresh.
        /// </summary>
        private void RefreshLeaderboards()
        {
            if (null != _userIdentity && UserIdentityViewModel.DefaultId != _userIdentity.GetUserIdentityID())
            {
                EventRecordModel.Session.CreateNewLogFile(false);
                UpdatePointsAndAggregateLogs_OnSessionLogFileCreatedEvent(this, EventArgs.Empty);
            }
        }

        private bool CanRefreshLeaderboards()
        {
            return LeaderboardRefreshTaskAvailable;
        }

        private ContentViewModel contentViewModel;
        private UserStatsViewModel userStatsViewModel;
        private UserLeaderboardViewModel userLeaderboardViewModel;
        private TeamLeaderboardViewModel teamLeaderboardViewModel;
        private TopCommandListViewModel topCommandsViewModel;
        private JenkinsLeaderboardViewModel jenkinsLeaderboardViewModel;

        /// <summary>
        /// Making the stats view visible runs one points update at once and then starts the
        /// ten-second timer; hiding it stops the timer, so points are polled only while the view is
        /// visible. Setting the value it already has does nothing.
        /// </summary>
        public bool IsUserStatsViewVisible
        {
            get { return isUserStatsViewVisible; }
            set
            {
                if (value != isUserStatsViewVisible)
                {
                    isUserStatsViewVisible = value;
                    if (isUserStatsViewVisible)
                    {
                        pointsUpdateTimer_Tick(this, EventArgs.Empty);
                        pointsUpdateTimer.Start();
                    }
                    else
                    {
                        pointsUpdateTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Each tick, and the immediate call when the stats view becomes visible, goes through
        /// UpdatePointsForCurrentFile, which drops the call while another update is still running.
        /// </summary>
        public void pointsUpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdatePointsForCurrentFile();
        }
    }

    /// <summary>
    /// Base for anything shown in the content area. Name is fixed at construction, and
    /// SetupChildViewModels uses it as the label of each navigation item.
    /// </summary>
    public abstract class ContentViewModel : DRAVEVIO.Commons.Mvvm.ViewModel
    {
        protected ContentViewModel(string name)
        {
            Name = name;
        }

        public string Name
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Placeholder content that SetupChildViewModels shows until Initialize's continuation replaces
    /// it.
    /// </summary>
    public class BlazeIsLoadingViewModel : ContentViewModel
    {

        public BlazeIsLoadingViewModel()
            : base("Loading...")
        {
            Message = "Blaze is loading.";
        }

        public string Message
        {
            get { return message; }
            // Raises a notification on every set, even when the value is unchanged; only the
            // constructor sets it.
            private set { message = value; OnPropertyChanged("Message"); }
        }

        private string message;
    }
}
