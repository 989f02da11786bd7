using System;
using System.IO;
using Blaze.State;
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
