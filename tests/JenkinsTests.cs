using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Blaze.DataSource.Jenkins;
using blazeDBInterface;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Services;
using DRAVEVIO.MainApp;
using LogDataAnalysisTools.AnalysisTools;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The Jenkins data source as the package runs it, against the Jenkins and SQL Server stand-ins.
    /// </summary>
    [Collection("Host")]
    public class JenkinsTests
    {
        private static readonly Guid MenuCommands = new Guid("c3334371-fc73-4a29-95c7-1df3a6f9f1a3");
        private static readonly DateTime FirstBuild = new DateTime(2026, 6, 1, 9, 0, 0, DateTimeKind.Utc);
        private readonly HostFixture host;

        public JenkinsTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void OwnedTeamsNewBuildsAreLoggedOnceUploadedScoredAndOnTheJenkinsLeaderboard()
        {
            string team = "Jenkins " + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Build 1 fails, builds 2 to 11 pass with every test, build 12 is unstable with failing tests.
            var builds = new List<XElement> { Build(1, "FAILURE", 3, 7) };
            builds.AddRange(Enumerable.Range(2, 10).Select(n => Build(n, "SUCCESS", 20, 0)));
            builds.Add(Build(12, "UNSTABLE", 15, 5));
            string dataFile = Path.Combine(TestFolders.NewFolder(), "jenkins.xml");
            WriteJob(dataFile, builds);
            // No points flow of an earlier test may still be running over the same log.
            HostFixture.WaitFor(() => host.ViewModel.LeaderboardRefreshTaskAvailable);

            using (var jenkins = new JenkinsStandIn.Server(0, dataFile))
            {
                jenkins.Start();
                string job = jenkins.JobUrl("Blaze");
                Assert.True(host.OnUi(() => host.ViewModel.AddTeam(team)));
                Assert.True(host.OnUi(() => host.ViewModel.AddJenkinsServerForTeam(jenkins.BaseUrl, team)));
                Assert.True(host.OnUi(() => host.ViewModel.AddJenkinsJobForTeam(job, team)));
                int teamId = host.ViewModel.GetTeamId(team);
                ContestList contest = host.ViewModel.SelectedContest;
                try
                {
                    // A stop and a start from the menu before anything is logged leave the log readable.
                    RestartFromMenu();
                    string log = RunFlow(contest);

                    Assert.Equal("Jenkins.log", Path.GetFileName(log));
                    List<TeamFileLogEntry> lines = TeamLines(log, teamId);
                    Assert.Equal(Enumerable.Range(0, 12).Select(n => FirstBuild.AddHours(n)), lines.Select(l => l.Timestamp.ToUniversalTime()));
                    Assert.All(lines, l => Assert.Equal(new[] { job, "Build" }, new[] { l.ArtifactId, l.EventName }));
                    Assert.Equal("{\"status\":\"FAILURE\",\"tests\":{\"passed\":3,\"failed\":7,\"skipped\":0}}", lines[0].EventData);
                    Assert.Equal("{\"status\":\"UNSTABLE\",\"tests\":{\"passed\":15,\"failed\":5,\"skipped\":0}}", lines[11].EventData);
                    Assert.Equal(lines.Select(l => l.EventData), TeamLogRows(teamId, job));
                    // Builds 11 and 12 close runs of ten builds that did not fail (10 points each);
                    // build 11 also closes ten builds whose tests all passed (10 more).
                    Assert.Equal(30, TeamPoints(teamId, contest));
                    Assert.Contains(new LeaderboardViewsQuery(host.Database.ConnectionString).LeaderboardForJenkinsQuery(contest),
                        row => row.nickname == team && row.Points == 30);

                    // A stop and a start from the menu, a new build: only that one is logged, once,
                    // and it extends the run of builds that did not fail (10 more).
                    RestartFromMenu();
                    builds.Add(Build(13, "SUCCESS", 20, 0));
                    WriteJob(dataFile, builds);
                    RunFlow(contest);

                    lines = TeamLines(log, teamId);
                    Assert.Equal(13, lines.Count);
                    Assert.Equal(FirstBuild.AddHours(12), lines[12].Timestamp.ToUniversalTime());
                    Assert.Equal(lines.Select(l => l.EventData), TeamLogRows(teamId, job));
                    Assert.Equal(40, TeamPoints(teamId, contest));
                }
                finally
                {
                    // Later points flows must not ask the stopped stand-in.
                    host.OnUi(() => host.ViewModel.DeleteJenkinsJobForTeam(job, team));
                }
            }
        }

        [Fact]
        public void BuildsResultsAndTestReportsAreReadFromTheJenkinsXmlApi()
        {
            string dataFile = Path.Combine(TestFolders.NewFolder(), "jenkins.xml");
            var started = new DateTime(2026, 5, 1, 12, 0, 5, 730, DateTimeKind.Utc);
            var success = Build(1, "SUCCESS", 10, 0, 1);
            success.SetAttributeValue("time", started.ToString("o"));
            WriteJob(dataFile, new[] { success, Build(2, "UNSTABLE", 8, 2, 0), Build(3, "FAILURE", null, null) });

            using (var jenkins = new JenkinsStandIn.Server(0, dataFile))
            {
                jenkins.Start();
                var xml = new XmlService();
                var jobs = new JobService(xml, new BuildService(xml, new TestResultService(xml)));
                Job job = jobs.GetJob(new Job { Url = new Uri(jenkins.JobUrl("Blaze")) });

                Assert.True(job.IsFilled);
                Assert.Equal("Blaze", job.Name);
                // Newest first, as Jenkins lists them.
                Assert.Equal(new[] { 3, 2, 1 }, job.Builds.Select(b => b.Number));
                Build first = job.Builds[2], second = job.Builds[1], failed = job.Builds[0];
                Assert.Equal(new Uri(jenkins.JobUrl("Blaze") + "1/"), first.Url);
                Assert.Equal(started, first.CreationTime);
                Assert.Equal(DateTimeKind.Utc, first.CreationTime.Kind);
                Assert.Equal(new[] { BuildStatus.SUCCESS, BuildStatus.UNSTABLE, BuildStatus.FAILURE }, new[] { first.Status, second.Status, failed.Status });
                Assert.True(first.TestReport.IsFilled);
                Assert.Equal(new[] { 10, 0, 1 }, new[] { first.TestReport.PassedCount, first.TestReport.FailedCount, first.TestReport.SkippedCount });
                Assert.Equal(new[] { 8, 2, 0 }, new[] { second.TestReport.PassedCount, second.TestReport.FailedCount, second.TestReport.SkippedCount });
                // A build without tests has no report to fetch.
                Assert.False(failed.TestReport.IsFilled);
            }
        }

        [Fact]
        public void BuildAndTestStreaksScoreOnlyInsideTheContestsDates()
        {
            var contest = new ContestList { Id = 7, BeginDate = new DateTime(2026, 3, 1), EndDate = new DateTime(2026, 4, 1) };
            var lines = new[]
            {
                // job-a: a run that starts before the contest and reaches three at its first instant,
                // which the window leaves out; it keeps the build run through failing tests and ends
                // with a failed build.
                Line("2026-02-28 22:00:00Z", 41, "job-a", "SUCCESS", 10, 0),
                Line("2026-02-28 23:00:00Z", 41, "job-a", "SUCCESS", 10, 0),
                Line("2026-03-01 00:00:00Z", 41, "job-a", "SUCCESS", 10, 0),
                Line("2026-03-02 10:00:00Z", 41, "job-a", "SUCCESS", 9, 1),
                Line("2026-03-03 10:00:00Z", 41, "job-a", "UNSTABLE", 5, 5),
                Line("2026-03-04 10:00:00Z", 41, "job-a", "FAILURE", 10, 0),
                // job-b: its own run, reaching three only at the contest's end, which the window takes in.
                Line("2026-03-10 10:00:00Z", 41, "job-b", "SUCCESS", null, null),
                Line("2026-03-20 10:00:00Z", 41, "job-b", "SUCCESS", null, null),
                Line("2026-04-01 00:00:00Z", 41, "job-b", "SUCCESS", null, null),
                Line("2026-03-10 10:00:00Z", 42, "job-c", "SUCCESS", 10, 0),
                Line("2026-03-11 10:00:00Z", 42, "job-c", "SUCCESS", 10, 0),
            };
            string log = Path.Combine(TestFolders.NewFolder(), "Jenkins.log");
            // The calculator orders each job's builds by time itself.
            File.WriteAllLines(log, Enumerable.Reverse(lines));

            Dictionary<int, int> points;
            // Scored while the team logger still has the log open for writing, as log4net opens it.
            using (new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                points = new BuildPointsCalculator().GetTeamPointsForBuilds(log, contest, 3, 10, 0.9, 5);
            }

            // The window is start < date <= end. job-a: build runs of three end on Mar 2 and 3
            // (2 x 10) and a test run of three passing at least 90% on Mar 2 (5); job-b's run ends on
            // Apr 1 (10). Team 42 never reaches three.
            Assert.Equal(new Dictionary<int, int> { { 41, 35 }, { 42, 0 } }, points);
        }

        private void RestartFromMenu()
        {
            Assert.True(host.Host.InvokeMenuCommand(MenuCommands, 0x102));
            Assert.True(host.Host.InvokeMenuCommand(MenuCommands, 0x100));
            HostFixture.WaitFor(() => host.Collector.DataCollectionIsActive);
        }

        private string RunFlow(ContestList contest)
        {
            // As the points flow calls the data source: query, upload, then points per contest.
            var source = DataSourceControl.GetDataServices().OfType<JenkinsTeamDataRetrievalControl>().Single();
            string log = source.DoQueryToGenerateLog();
            // Uploaded while the team logger has the log open for writing, as log4net opens it.
            using (new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                Assert.Equal(new[] { log }, source.UploadDataFromLog(host.Database.ConnectionString));
            }
            source.UpdatePointsForLogFile(log, contest, host.Database.ConnectionString);
            return log;
        }

        private static List<TeamFileLogEntry> TeamLines(string log, int teamId)
        {
            return File.ReadAllLines(log).Select(l => new TeamFileLogEntry(l)).Where(e => e.TeamId == teamId.ToString()).ToList();
        }

        private List<string> TeamLogRows(int teamId, string job)
        {
            return host.Database.Rows("SELECT EventData FROM dbo.TeamLog WHERE TeamId = @p0 AND ArtifactId = @p1 AND EventName = 'Build' ORDER BY Timestamp", teamId, job)
                .Select(r => (string)r[0]).ToList();
        }

        private object TeamPoints(int teamId, ContestList contest)
        {
            return host.Database.Scalar("SELECT Points FROM dbo.TeamPointsForContest WHERE TeamId = @p0 AND ContestId = @p1", teamId, contest.Id);
        }

        private static XElement Build(int number, string result, int? passed, int? failed, int? skipped = 0)
        {
            return new XElement("build", new XAttribute("number", number),
                new XAttribute("time", FirstBuild.AddHours(number - 1).ToString("yyyy-MM-ddTHH:mm:ssZ")), new XAttribute("result", result),
                passed == null ? null : new XAttribute("passed", passed), failed == null ? null : new XAttribute("failed", failed),
                passed == null ? null : new XAttribute("skipped", skipped));
        }

        private static void WriteJob(string dataFile, IEnumerable<XElement> builds)
        {
            new XElement("jenkins", new XElement("job", new XAttribute("name", "Blaze"), builds)).Save(dataFile);
        }

        private static string Line(string time, int teamId, string job, string status, int? passed, int? failed)
        {
            string tests = passed == null ? "" : ",\"tests\":{\"passed\":" + passed + ",\"failed\":" + failed + ",\"skipped\":0}";
            return string.Join(",", time, teamId, job, "Build", "{\"status\":\"" + status + "\"" + tests + "}");
        }
    }
}
