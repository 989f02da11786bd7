/*
 * Checks three parts of the logging layer that do not need the host. First, the machine identifier
 * is written to userkey.res on the first Initialize and read back unchanged by a new instance.
 * Second, ConfigureLog4Net reports false for a configuration that log4net cannot apply. Third,
 * timestamps written by the session and team loggers under a non-UTC zone parse back to the same
 * instant.
 */
using System;
using System.IO;
using Blaze.State;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    public class LogFileControlTests
    {
        [Fact]
        public void MachineUuidIsStoredOnFirstRunAndReadBackOnTheNext()
        {
            // The folder does not exist yet: the first run creates it.
            string dir = Path.Combine(TestFolders.NewFolder(), "blazeLog");
            // The first instance creates the folder and the key file, and the assertions check
            // that its value parses as a GUID.
            var first = new userGUID();
            first.Initialize(dir);
            Assert.True(Guid.TryParse(first.ToString(), out _));
            Assert.True(File.Exists(Path.Combine(dir, "userkey.res")));

            // The second instance finds the existing file, so it must report the same value rather
            // than generate a new one.
            var second = new userGUID();
            second.Initialize(dir);
            Assert.Equal(first.ToString(), second.ToString());
        }

        [Fact]
        public void ConfigurationIsReportedAppliedOnlyWithoutErrors()
        {
            string dir = TestFolders.NewFolder();
            string good = Path.Combine(dir, "good.config"), bad = Path.Combine(dir, "bad.config");
            File.WriteAllText(good, "<log4net><logger name=\"Blaze.Tests.Config\"><level value=\"INFO\" /></logger></log4net>");
            // The logger refers to an appender named Missing, which this configuration never
            // defines. This is the error that must turn the result to false.
            File.WriteAllText(bad, "<log4net><logger name=\"Blaze.Tests.Config\"><appender-ref ref=\"Missing\" /></logger></log4net>");

            Assert.True(Log4NetWrapper.ConfigureLog4Net(good));
            Assert.False(Log4NetWrapper.ConfigureLog4Net(bad));
        }

        [Fact]
        public void LocalEventTimesReadBackUnshiftedOutsideUtc()
        {
            // TZ chooses the local zone on Unix. ClearCachedData drops the cached
            // TimeZoneInfo.Local, so the new zone applies from the next call.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // The logger name is unique per run, so this test's loggers and appenders cannot
                // mix with loggers that other tests set up.
                string dir = TestFolders.NewFolder(), name = "local-" + Guid.NewGuid().ToString("N");
                // 10:30 in Berlin on 2 March is winter time (UTC+1), so the instant the entries
                // must keep is 09:30 UTC.
                var local = new DateTime(2026, 3, 2, 10, 30, 0, DateTimeKind.Local);
                var blazeLog = new BlazeFileLogger();
                blazeLog.SetupLog(name);
                blazeLog.StartLog(name, Path.Combine(dir, "blaze.log"));
                new BlazeFileLogEntry(local, "Edit.Copy", "Immediate", "A.cs", "Edit").ToLog(blazeLog);
                blazeLog.StopLog();
                var teamLog = new TeamFileLogger();
                teamLog.SetupLog(name + ".team");
                teamLog.StartLog(name + ".team", Path.Combine(dir, "team.log"));
                new TeamFileLogEntry { Timestamp = local, TeamId = "1", ArtifactId = "job", EventName = "Build", EventData = "{}" }.ToLog(teamLog);
                teamLog.StopLog();

                // The logs are read only after StopLog, and a leading byte-order mark is trimmed
                // before the line is parsed.
                string blazeLine = File.ReadAllLines(Path.Combine(dir, "blaze.log"))[0].TrimStart('\uFEFF');
                string teamLine = File.ReadAllLines(Path.Combine(dir, "team.log"))[0].TrimStart('\uFEFF');
                // Both sides are compared in UTC, so the check depends only on the instant and not
                // on the DateTimeKind that the parser returns.
                Assert.Equal(local.ToUniversalTime(), new BlazeFileLogEntry(blazeLine).EventDate.ToUniversalTime());
                Assert.Equal(local.ToUniversalTime(), new TeamFileLogEntry(teamLine).Timestamp.ToUniversalTime());
            }
            finally
            {
                // The variable and the cache are reset in finally, so later code does not run
                // under Berlin time after a failure.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
