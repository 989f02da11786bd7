using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlazeDataInterface;
using blazeDBInterface;
using DRAVEVIO.MainApp.Properties;
using DRAVEVIO.MainApp.ViewModel;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    [Collection("Host")]
    public class PointsTests
    {
        private readonly HostFixture host;

        public PointsTests(HostFixture host)
        {
            this.host = host;
        }

        private string RepositoryFile
        {
            get { return Path.Combine(BlazeFileLoggerFactory.LogDirectoryPath, Settings.Default.logStatisticsRepository); }
        }

        private int UserId
        {
            // Convert.ToInt32 takes whatever numeric type the scalar comes back as.
            get { return Convert.ToInt32(host.Database.Scalar("SELECT Id FROM dbo.UserIdentity WHERE uuid = @p0", host.ViewModel.Uuid)); }
        }

        private static string Line(DateTime time, string uuid, string eventName, string artifact = "MySolution.sln")
        {
            // "u" writes the time as given, with a trailing Z and no conversion. For example:
            // 2026-12-13 09:00:00Z,uuid,Edit.Paste,Immediate,MySolution.sln,NA.
            return time.ToString("u") + "," + uuid + "," + eventName + ",Immediate," + artifact + ",NA";
        }

        [Fact]
        public void RefreshScoresAggregatesAndUploadsFinishedLogsAndPushesTheUsersPoints()
        {
            string uuid = host.ViewModel.Uuid;
            string finished = Path.Combine(BlazeFileLoggerFactory.LogDirectoryPath, "blazetemp 2026-12-13 09.00.00.log");
            DateTime time = DateTime.UtcNow.AddMinutes(-5);
            // A random artifact marks this test's rows among the others in the shared database.
            string artifact = Guid.NewGuid().ToString("N");
            // One second apart, so ORDER BY EventDate returns the events in the order written.
            File.WriteAllLines(finished, new[] { "Build.BuildSolution", "Edit.Paste", "Edit.Undo" }.Select((e, i) => Line(time.AddSeconds(i), uuid, e, artifact)));

            host.RunPointsFlow(finished, () => host.OnUi(() => host.ViewModel.RefreshLeaderboardsCommand.Execute(null)));

            Assert.Contains(Line(time, uuid, "Build.BuildSolution", artifact), File.ReadAllLines(LogUploadControl.AggregateFileName));
            Assert.Equal(new object[] { "Build.BuildSolution", "Edit.Paste", "Edit.Undo" },
                host.Database.Rows("SELECT EventName FROM dbo.[Log] WHERE UIID = @p0 AND ArtifactReference = @p1 ORDER BY EventDate", UserId, artifact).Select(r => r[0]));
            // The repository kept the finished log's points on the aggregate, and they were pushed.
            var repository = new LogStatisticsRepository();
            repository.LoadFromFile(RepositoryFile);
            // Checked as a lower bound, since the aggregate also holds logs folded in earlier.
            Assert.True(repository.GetPoints(LogUploadControl.AggregateFileName, 1) >= 5 + 1 + 1);
            // The value pushed for contest 1 is the repository's total for that contest.
            Assert.Equal(repository.GetPoints(1), Convert.ToInt32(host.Database.Scalar("SELECT Points FROM dbo.UserPointsForContest WHERE UIID = @p0 AND ContestID = 1", UserId)));
        }

        [Fact]
        public void UserStatsShowTheSelectedContestsPointsCareerPointsAndLevel()
        {
            var stats = (UserStatsViewModel)host.ViewModel.NavbarViewModel.Items.First().CommandParameter;
            ContestList current = host.ViewModel.Contests.Single(c => c.Id == 1);
            // Switching to contest 2 and back makes the stats recompute for contest 1.
            Action selectAnotherContestAndBack = () => host.OnUi(() =>
            {
                host.ViewModel.SelectedContest = host.ViewModel.Contests.Single(c => c.Id == 2);
                host.ViewModel.SelectedContest = current;
            });
            selectAnotherContestAndBack();
            HostFixture.WaitFor(() => stats.Points >= 0);
            // Lets any refresh still under way finish, so the baseline read below is settled.
            System.Threading.Thread.Sleep(2000);
            int points = stats.Points;
            // Points of other contests, which the new events must not change.
            int otherContests = stats.CareerPoints - stats.Points;

            // Six closed bugs at 20 points each are logged in the current session.
            File.AppendAllLines(BlazeFileLoggerFactory.blazeLogFileName, Enumerable.Range(0, 6).Select(i => Line(DateTime.UtcNow, host.ViewModel.Uuid, "TFS.BugClosed")));
            selectAnotherContestAndBack();

            // 6 × 20 = 120 points are added to the current contest.
            HostFixture.WaitFor(() => stats.Points == points + 120);
            Assert.Equal(otherContests, stats.CareerPoints - stats.Points);
            var thresholds = Settings.Default.PointsLevels.Cast<string>().Select(int.Parse).ToList();
            // The level counts the thresholds the points reach. For example, with thresholds 0,
            // 100 and 500, 150 points give level 2.
            Assert.Equal(thresholds.TakeWhile(t => stats.Points >= t).Count(), stats.Level);
            Assert.True(stats.Level >= 2);
        }

        [Fact]
        public void PointsAreRecoveredFromTheDatabaseWhenTheRepositoryIsMissing()
        {
            // The identity is established before points can be pushed for its Id.
            var uivm = new UserIdentityViewModel(host.ViewModel.Uuid, host.Database.ConnectionString);
            uivm.DoQueryToSetEstablishedUserIdentity(host.ViewModel.Uuid);
            new UserPointsForContestViewModel(host.Database.ConnectionString).PushUserPointsForContest(UserId, 2, 42, DateTime.UtcNow);

            // A fresh folder holds no repository file, so the 42 points can only come from the
            // database.
            var recovered = WithLogFolder(TestFolders.NewFolder(), () =>
            {
                new LogViewPoints().InitializeDataSources(host.ViewModel.Contests.ToList(), host.Database.ConnectionString, uivm);
                var repository = new LogStatisticsRepository();
                repository.LoadFromFile(RepositoryFile);
                return repository.GetPoints(LogUploadControl.AggregateFileName, 2);
            });

            Assert.Equal(42, recovered);
        }

        [Fact]
        public void OnlyContestsOpenWhenTheLogWasWrittenScoreItWithTheRowsOfTheirLevel()
        {
            TestData.WriteClassificationCache();
            string folder = TestFolders.NewFolder();
            string log = Path.Combine(folder, "blazetemp 2025-06-01 10.00.00.log");
            File.WriteAllLines(log, new[] { "Build.BuildSolution", "TFS.BugClosed" }.Select(e => Line(new DateTime(2025, 6, 1, 10, 0, 0), host.ViewModel.Uuid, e)));
            // The write time matches the lines: inside the 2025 contests and before the 2026 one
            // begins.
            File.SetLastWriteTimeUtc(log, new DateTime(2025, 6, 1, 10, 5, 0, DateTimeKind.Utc));
            var level1In2025 = new ContestList { Id = 31, Contest = "A", LevelNumber = 1, BeginDate = new DateTime(2025, 1, 1), EndDate = new DateTime(2026, 1, 1) };
            var level2In2025 = new ContestList { Id = 32, Contest = "B", LevelNumber = 2, BeginDate = new DateTime(2025, 1, 1), EndDate = new DateTime(2026, 1, 1) };
            var level1In2026 = new ContestList { Id = 33, Contest = "C", LevelNumber = 1, BeginDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2027, 1, 1) };

            var points = WithLogFolder(folder, () =>
            {
                var logViewPoints = new LogViewPoints();
                // An empty list and then null are both accepted without an exception.
                logViewPoints.InitializeDataSources(new List<ContestList>(), null, null);
                // With no contest list loaded, nothing is scored, and nothing fails.
                logViewPoints.InitializeDataSources(null, null, null);
                logViewPoints.UpdatePointsIfLogFileModified(log, new List<ContestList> { level1In2025, level2In2025, level1In2026 });
                return new[] { level1In2025, level2In2025, level1In2026 }.Select(c => logViewPoints.GetPointsCurrentFile(log, c)).ToArray();
            });

            // Level 1 scores 5 + 20, level 2 scores 3 + 15, and the 2026 contest, not yet open,
            // scores 0.
            Assert.Equal(new[] { 5 + 20, 3 + 15, 0 }, points);
        }

        /// <summary>
        /// Runs the action with the log folder set to the given one, as a fresh install would have it.
        /// </summary>
        private static T WithLogFolder<T>(string folder, Func<T> action)
        {
            // The path is static and shared, so the package's folder is put back even if the
            // action throws.
            string packageFolder = BlazeFileLoggerFactory.LogDirectoryPath;
            BlazeFileLoggerFactory.LogDirectoryPath = folder;
            try
            {
                return action();
            }
            finally
            {
                BlazeFileLoggerFactory.LogDirectoryPath = packageFolder;
            }
        }
    }
}
