using System;
using System.IO;
using System.Linq;
using Blaze.State;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    public class LogFileControlTests
    {
        [Fact]
        public void SessionLogLineWrittenByFileLoggerParsesBack()
        {
            string dir = TestFolders.NewFolder();
            BlazeFileLoggerFactory.LogDirectoryPath = dir;
            var logger = BlazeFileLoggerFactory.CreateBlazeFileLogger("format-test");
            var written = new BlazeFileLogEntry(new DateTime(2020, 1, 2, 3, 4, 5), "Build.BuildSolution", "Immediate", "MySolution.sln", "Build");
            written.uuid = "6a9c1b3e-2f4d-4c7a-9b1e-0d2f3a4b5c6d";
            written.ToLog(logger);
            logger.StopLog();

            string line = File.ReadAllLines(logger.LogFileName).Single();
            var read = new BlazeFileLogEntry(line);

            Assert.Equal(written.EventDate, read.EventDate.ToUniversalTime());
            Assert.Equal("6a9c1b3e-2f4d-4c7a-9b1e-0d2f3a4b5c6d", read.uuid);
            Assert.Equal("Build.BuildSolution", read.EventName);
            Assert.Equal("Immediate", read.TypeName);
            Assert.Equal("MySolution.sln", read.ArtifactReference);
            Assert.Equal("Build", read.Class1);
        }

        [Fact]
        public void MachineUuidIsStoredOnFirstRunAndReadBackOnTheNext()
        {
            string dir = TestFolders.NewFolder();
            var first = new userGUID();
            first.Initialize(dir);
            Assert.True(Guid.TryParse(first.ToString(), out _));
            Assert.True(File.Exists(Path.Combine(dir, "userkey.res")));

            var second = new userGUID();
            second.Initialize(dir);
            Assert.Equal(first.ToString(), second.ToString());
        }
    }
}
