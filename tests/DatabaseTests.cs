/*
 * Drives the program's database classes against the server of one SqlServerFixture, shared by
 * every test in the class. Tests therefore use fresh uuids, team names and nickname tags, and
 * filter results by them, so rows from other tests do not interfere. Users are made through
 * NewUser the way the program makes them. The contest test deletes a row only on a second fixture
 * it creates and disposes itself. Two tests point the static log folder at a temporary one and
 * restore it afterwards, and one test shows what each class returns when no server answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using blazeDBInterface;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The database jobs, through 007's own classes, against the SQL Server stand-in.
    /// </summary>
    public class DatabaseTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// Contest 1, given without dates, is the contest the tests push points for and query the
        /// boards of.
        /// </summary>
        private static readonly ContestList Current = new ContestList { Id = 1, Contest = "Current", LevelNumber = 1 };
        private readonly SqlServerFixture server;

        public DatabaseTests(SqlServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void IdentityIsFoundOrCreatedForTheUuidAndKeepsItsNewNickname()
        {
            string uuid = Guid.NewGuid().ToString();
            var first = new UserIdentityViewModel(uuid, server.ConnectionString);
            UserIdentity created = first.DoQueryToSetEstablishedUserIdentity(uuid);
            // New identities get ids above OrphanOwnerId, and the server's output serves as the
            // failure message.
            Assert.True(created.Id > TeamViewModel.OrphanOwnerId, server.Output);
            // A newly created identity keeps the nickname "unknown" until it is updated.
            Assert.Equal("unknown", created.nickname);

            first.UpdateUserIdentity(new UserIdentity { Id = created.Id, uuid = uuid, nickname = "Ada" });

            // A second view model for the same uuid must find the stored row rather than create
            // another.
            var second = new UserIdentityViewModel(uuid, server.ConnectionString);
            UserIdentity found = second.DoQueryToSetEstablishedUserIdentity(uuid);
            Assert.Equal(created.Id, found.Id);
            Assert.Equal("Ada", found.nickname);
            Assert.Equal("Ada", server.Scalar("SELECT nickname FROM dbo.UserIdentity WHERE uuid = @p0", uuid));
        }

        [Fact]
        public void ContestsAreLoadedFromTheDatabaseOverACacheADayOldAndCachedInTheConfigurationFolder()
        {
            string fileName = "ContestList-" + Guid.NewGuid().ToString("N") + ".xml";
            string cache = Path.Combine(Path.GetDirectoryName(typeof(ContestListViewModel).Assembly.Location), "Configuration", fileName);
            using (var oneContest = new SqlServerFixture())
            {
                // The row is deleted on this test's own fixture, leaving contest 1 alone in its
                // list.
                oneContest.Rows("DELETE FROM dbo.ContestList WHERE Id = 2");
                new XElement("ContestList", new ContestList { Id = 9, Contest = "Cached", LevelNumber = 1 }.ToXElement()).Save(cache);
                // Backdating the file by 30 hours makes it more than a day old, so Initialize must
                // go to the database.
                File.SetLastWriteTimeUtc(cache, DateTime.UtcNow.AddHours(-30));
                var contests = new ContestListViewModel();
                try
                {
                    Assert.True(contests.Initialize(oneContest.ConnectionString, fileName), oneContest.Output);

                    Assert.Equal(new[] { "Current" }, contests.contestListData.Select(c => c.Contest));
                    ContestList current = contests.GetCurrentContest();
                    Assert.Equal(1, current.Id);
                    Assert.Equal(new DateTime(2026, 1, 1), current.BeginDate);
                    Assert.Equal(new DateTime(2031, 1, 1), current.EndDate);
                    // The database's list then replaces the old cache file.
                    Assert.DoesNotContain("Cached", File.ReadAllText(cache));
                }
                finally
                {
                    // The folder beside the assembly outlives the test, so the file is removed
                    // even when an assert fails.
                    File.Delete(cache);
                }
            }
        }

        [Fact]
        public void TeamsRefuseWhatOnlyTheirOwnerOrAnOrphanAllowsAndKeepMembershipOnce()
        {
            int owner = NewUser("owner");
            int member = NewUser("member");
            var teams = new TeamViewModel(server.ConnectionString);
            string name = "Team " + Guid.NewGuid().ToString("N").Substring(0, 8);

            // CreateTeam returns the new team's id. Creating a team whose name is taken returns
            // that same id, whoever asks.
            int id = teams.CreateTeam(name, owner);
            Assert.True(id > 0, server.Output);
            Assert.Equal(id, teams.CreateTeam(name, member));
            // Only the owner may rename a team.
            Assert.False(teams.RenameTeam(name, member, name + " B"));
            // A name of the column's 50 characters is taken, one more is not.
            string longest = name.PadRight(50, 'x');
            Assert.False(teams.RenameTeam(name, owner, longest + "x"));
            Assert.True(teams.RenameTeam(name, owner, longest));
            name = longest;

            // Joining twice succeeds both times but stores one membership, and creating a team
            // does not make its owner a member.
            Assert.True(teams.JoinTeam(name, member));
            Assert.True(teams.JoinTeam(name, member));
            Assert.Equal(new[] { member }, teams.GetTeamMembers(name));
            TeamMembership asOwner = teams.GetTeamsWithMembershipForUser(owner).Single(t => t.TeamName == name);
            Assert.False(asOwner.IsMember);
            Assert.True(asOwner.IsOwner);
            // Leaving a team one is not in fails.
            Assert.True(teams.LeaveTeam(name, member));
            Assert.False(teams.LeaveTeam(name, member));

            // Only the owner can abandon a team. Once it is abandoned, the first adopter becomes
            // the owner and later ones are refused, as the stored OwnerID shows.
            Assert.False(teams.AbandonTeam(name, member));
            Assert.True(teams.AbandonTeam(name, owner));
            Assert.True(teams.AdoptTeam(name, member));
            Assert.False(teams.AdoptTeam(name, owner));
            Assert.Equal(member, server.Scalar("SELECT OwnerID FROM dbo.Team WHERE Id = @p0", id));
        }

        [Fact]
        public void LeaderboardsListPointsHighestFirstWithoutZeroes()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            int ada = NewUser("Ada " + tag);
            int bob = NewUser("Bob " + tag);
            int cy = NewUser("Cy " + tag);
            int dee = NewUser("Dee " + tag);
            var points = new UserPointsForContestViewModel(server.ConnectionString);
            // Cy gets 0 points, so every board below leaves Cy out.
            points.PushUserPointsForContest(ada, 1, 100, DateTime.UtcNow);
            points.PushUserPointsForContest(bob, 1, 40, DateTime.UtcNow);
            points.PushUserPointsForContest(cy, 1, 0, DateTime.UtcNow);
            points.PushUserPointsForContest(dee, 1, 70, DateTime.UtcNow);
            var teams = new TeamViewModel(server.ConnectionString);
            string red = "Red " + tag, blue = "Blue " + tag, idle = "Idle " + tag;
            int redId = teams.CreateTeam(red, ada);
            int blueId = teams.CreateTeam(blue, dee);
            int idleId = teams.CreateTeam(idle, cy);
            teams.JoinTeam(red, ada);
            teams.JoinTeam(red, bob);
            teams.JoinTeam(red, cy);
            teams.JoinTeam(blue, dee);
            teams.JoinTeam(idle, cy);
            // Each tuple gives a user, an event name and how many rows of that event to insert.
            var log = new List<Tuple<int, string, int>>
            {
                Tuple.Create(ada, "Build.BuildSolution", 4), Tuple.Create(ada, "Edit.Paste", 1),
                Tuple.Create(bob, "Edit.Paste", 2), Tuple.Create(bob, "Debug.Start", 1),
                Tuple.Create(cy, "View.SolutionExplorer", 5), Tuple.Create(dee, "View.SolutionExplorer", 9)
            };
            foreach (Tuple<int, string, int> entry in log)
            {
                for (int i = 0; i < entry.Item3; i++)
                {
                    server.Rows("INSERT INTO dbo.[Log] (EventDate, EventName, TypeName, ArtifactReference, UIID) VALUES (@p0, @p1, 'Immediate', 'MySolution.sln', @p2)",
                        new DateTime(2026, 6, 1), entry.Item2, entry.Item1);
                }
            }
            // Ada's extra Debug.Start row, dated a year before the others and with an empty
            // artifact, is not counted below, so Debug.Start stays at 1.
            server.Rows("INSERT INTO dbo.[Log] (EventDate, EventName, TypeName, ArtifactReference, UIID) VALUES (@p0, 'Debug.Start', 'Immediate', '', @p1)",
                new DateTime(2025, 6, 1), ada);
            var teamPoints = new TeamPointsForContestViewModel(server.ConnectionString);
            teamPoints.PushTeamPointsForContest(redId, 1, 30, DateTime.UtcNow);
            teamPoints.PushTeamPointsForContest(blueId, 1, 50, DateTime.UtcNow);
            teamPoints.PushTeamPointsForContest(idleId, 1, 0, DateTime.UtcNow);
            var query = new LeaderboardViewsQuery(server.ConnectionString);

            // Red's board lists Ada and Bob. On the teams board below, Red's 140 / 3 = 46.67 shows
            // as 46, and Idle's zero average is left out.
            Assert.Equal(new[] { "Ada " + tag + ":100", "Bob " + tag + ":40" }, Board(query.LeaderboardForTeamAndContestQuery(red, Current), null));
            // Teams rank by their members' average: Red (100 + 40 + 0) / 3, Blue 70.
            Assert.Equal(new[] { "Blue " + tag + ":70", "Red " + tag + ":46" }, Board(query.LeaderboardForTeamsQuery(Current), tag));
            // Commands come only from the Red members on its board: Ada's 4 builds, Paste at 1 + 2
            // = 3 from Ada and Bob, and Bob's one Debug.Start. Cy's five View.SolutionExplorer
            // rows do not appear.
            Assert.Equal(new[] { "Build.BuildSolution:4", "Edit.Paste:3", "Debug.Start:1" }, Board(query.TopCommandsForLeadersQuery(red, Current), null));
            // This board shows the team points pushed above rather than member averages: Blue 50,
            // Red 30, with Idle's 0 left out.
            Assert.Equal(new[] { "Blue " + tag + ":50", "Red " + tag + ":30" }, Board(query.LeaderboardForJenkinsQuery(Current), tag));
        }

        [Fact]
        public void PointsArePushedPulledAndRecoveredAndTeamPointsPushed()
        {
            int user = NewUser("Points");
            var points = new UserPointsForContestViewModel(server.ConnectionString);
            // Recovering points before any push gives 0.
            Assert.Equal(0, points.DoQueryRecoverHistoricalPointsForContest(user, 1));

            Assert.Equal(25, points.PushUserPointsForContest(user, 1, 25, new DateTime(2026, 12, 13, 10, 0, 0)));
            // A second push for the same user and contest replaces the points, giving 30 rather
            // than 55, and keeps one row, as the count below checks.
            Assert.Equal(30, points.PushUserPointsForContest(user, 1, 30, new DateTime(2026, 12, 13, 11, 0, 0)));
            // With no date given, LastUpdatedDate comes back as SQL Server's smallest datetime
            // value.
            Assert.Equal(7, points.PushUserPointsForContest(user, 2, 7, null));

            List<UserPointsForContest> pulled = points.PullPointsForAllContests(user).OrderBy(p => p.ContestID).ToList();
            Assert.Equal(new[] { "1:30", "2:7" }, pulled.Select(p => p.ContestID + ":" + p.Points));
            Assert.Equal(new DateTime(2026, 12, 13, 11, 0, 0), pulled[0].LastUpdatedDate);
            Assert.Equal(new DateTime(1753, 1, 1), pulled[1].LastUpdatedDate);
            Assert.Equal(30, points.DoQueryRecoverHistoricalPointsForContest(user, 1));
            Assert.Equal(1, server.Scalar("SELECT COUNT(*) FROM dbo.UserPointsForContest WHERE UIID = @p0 AND ContestID = 1", user));

            int team = new TeamViewModel(server.ConnectionString).CreateTeam("Points " + Guid.NewGuid().ToString("N").Substring(0, 8), user);
            var teamPoints = new TeamPointsForContestViewModel(server.ConnectionString);
            // Team points also replace on a second push: 12, then 15, stored as 15.
            Assert.Equal(12, teamPoints.PushTeamPointsForContest(team, 1, 12, DateTime.UtcNow));
            Assert.Equal(15, teamPoints.PushTeamPointsForContest(team, 1, 15, DateTime.UtcNow));
            Assert.Equal(15, server.Scalar("SELECT Points FROM dbo.TeamPointsForContest WHERE TeamId = @p0", team));
        }

        [Fact]
        public void SessionLogOfAnUnknownUuidIsUploadedUnderANewIdentity()
        {
            string dir = TestFolders.NewFolder();
            string uuid = Guid.NewGuid().ToString();
            string logFile = Path.Combine(dir, "session-blazetemp-1.log");
            string[] lines =
            {
                "2026-12-13 10:00:00Z," + uuid + ",Blaze.Session.Start,Session,MySolution.sln,Session",
                "2026-12-13 10:01:00Z," + uuid + ",Build.BuildSolution,Immediate,MySolution.sln,Build"
            };
            File.WriteAllLines(logFile, lines);
            LogUploadControl.SetConnectionString(server.ConnectionString);
            // LogDirectoryPath is static, so it is saved here and restored in finally for the
            // other tests.
            string logDirectory = BlazeFileLoggerFactory.LogDirectoryPath;
            BlazeFileLoggerFactory.LogDirectoryPath = dir;
            try
            {
                // The argument names a log that was never written, and only the finished session
                // log is returned as uploaded.
                Assert.Equal(new[] { logFile }, LogUploadControl.AggregateLogs(Path.Combine(dir, "current-blazetemp-2.log")));
            }
            finally
            {
                BlazeFileLoggerFactory.LogDirectoryPath = logDirectory;
            }

            object uiid = server.Scalar("SELECT Id FROM dbo.UserIdentity WHERE uuid = @p0", uuid);
            // Uploading a log whose uuid the database lacks creates an identity for it, and the
            // events are stored under that id in file order.
            Assert.True(Convert.ToInt32(uiid) > TeamViewModel.OrphanOwnerId, server.Output);
            Assert.Equal(new object[] { "Blaze.Session.Start", "Build.BuildSolution" },
                server.Rows("SELECT EventName FROM dbo.[Log] WHERE UIID = @p0 ORDER BY Id", uiid).Select(r => r[0]));
        }

        [Fact]
        public void ALogStillHeldByItsWriterIsUploadedOnlyOnceItIsReleased()
        {
            string dir = TestFolders.NewFolder();
            string logFile = Path.Combine(dir, "session-blazetemp-1.log");
            File.WriteAllLines(logFile, new[] { "2026-12-13 10:00:00Z," + Guid.NewGuid() + ",Edit.Paste,Immediate,MySolution.sln,NA" });

            // An open write handle that lets others only read keeps the log from being aggregated.
            using (new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                Assert.Empty(AggregateLogsIn(dir));
            }

            // Once the handle is disposed, the same call uploads the log, and the aggregate file
            // gets its single line.
            Assert.Equal(new[] { logFile }, AggregateLogsIn(dir));
            Assert.Single(File.ReadAllLines(Path.Combine(dir, "aggregatedata_16.csv")));
        }

        [Fact]
        public void WithoutTheDatabaseTheCodeKeepsItsFallbacks()
        {
            // Binding to port 0 takes a free port, and stopping the listener frees it again, so
            // the connection string names a port where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string unreachable = "Data Source=127.0.0.1," + port + ";Initial Catalog=blazeDB;User ID=blaze;Password=blaze;Connect Timeout=5";
            string uuid = Guid.NewGuid().ToString();

            UserIdentity identity = new UserIdentityViewModel(uuid, unreachable).DoQueryToSetEstablishedUserIdentity(uuid);

            // With no server, the identity falls back to DefaultId with the given uuid, a board
            // falls back to null, and pushes and team creation fall back to -1.
            Assert.Equal(UserIdentityViewModel.DefaultId, identity.Id);
            Assert.Equal(uuid, identity.uuid);
            Assert.Null(new LeaderboardViewsQuery(unreachable).LeaderboardForTeamsQuery(Current));
            Assert.Equal(-1, new UserPointsForContestViewModel(unreachable).PushUserPointsForContest(1, 1, 5, null));
            Assert.Equal(-1, new TeamViewModel(unreachable).CreateTeam("Offline", 1));
        }

        /// <summary>
        /// Aggregates and uploads the finished logs of the given log folder to this server.
        /// </summary>
        private List<string> AggregateLogsIn(string dir)
        {
            // Sets the server and log folder that the static LogUploadControl works on, and
            // restores the folder even if aggregation throws.
            LogUploadControl.SetConnectionString(server.ConnectionString);
            string logDirectory = BlazeFileLoggerFactory.LogDirectoryPath;
            BlazeFileLoggerFactory.LogDirectoryPath = dir;
            try
            {
                return LogUploadControl.AggregateLogs(null);
            }
            finally
            {
                BlazeFileLoggerFactory.LogDirectoryPath = logDirectory;
            }
        }

        /// <summary>
        /// A new identity with the given nickname, made the way the program makes one.
        /// </summary>
        private int NewUser(string nickname)
        {
            string uuid = Guid.NewGuid().ToString();
            var model = new UserIdentityViewModel(uuid, server.ConnectionString);
            // Finds or creates the identity by uuid, then stores the nickname, which would
            // otherwise stay "unknown".
            int id = model.DoQueryToSetEstablishedUserIdentity(uuid).Id;
            model.UpdateUserIdentity(new UserIdentity { Id = id, uuid = uuid, nickname = nickname });
            return id;
        }

        /// <summary>
        /// The rows as "nickname:points", checked to be positive and highest first; tag keeps only
        /// the rows whose nickname contains it.
        /// </summary>
        private List<string> Board(List<LeaderboardQueryResult> rows, string tag)
        {
            // The queries give null when no server answers, and the server output then explains
            // why.
            Assert.True(rows != null, server.Output);
            Assert.All(rows, r => Assert.True(r.Points > 0));
            // Comparing the points with their descending sort checks the order; equal points pass.
            Assert.Equal(rows.Select(r => r.Points).OrderByDescending(p => p), rows.Select(r => r.Points));
            // The tag filter runs only after the checks, so those checks cover every row,
            // including rows from other tests.
            return rows.Where(r => tag == null || r.nickname.Contains(tag)).Select(r => r.nickname + ":" + r.Points).ToList();
        }
    }
}
