/*
 * Tests of the TFS data source as run inside the host. Each test writes an XML data file that maps
 * a folder to a project and lists the server's work items, then points BLAZE_TFS_DATA at that
 * file. It then opens a solution in that folder on the host's UI thread, takes the single
 * WorkItemDataRetrievalControl and queries it for a log. Log lines are read back as
 * "event:artifact" strings. Environment variables are process-wide, so each test sets its own
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DataSourceTFS;
using DRAVEVIO.MainApp;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The TFS data source as the package runs it, over the TFS stand-in's data file.
    /// </summary>
    [Collection("Host")]
    public class TfsTests
    {
        /// <summary>
        /// Written both into the workspace mapping and into the server's collection list; the
        /// failed-lookup test leaves it out of the list.
        /// </summary>
        private const string Collection = "http://tfs.local:8080/tfs/DefaultCollection";
        private readonly HostFixture host;

        public TfsTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// The round-trip "o" format keeps the UTC marker on the change date.
        /// </summary>
        private static XElement WorkItem(int id, string project, string type, string state, DateTime changed)
        {
            return new XElement("workItem", new XAttribute("id", id), new XAttribute("project", project), new XAttribute("type", type),
                new XAttribute("state", state), new XAttribute("changedDate", changed.ToString("o")));
        }

        /// <summary>
        /// Maps a folder to the project, with the given work items on the server, and opens a
        /// solution in that folder in the host.
        /// </summary>
        private WorkItemDataRetrievalControl OpenSolutionOfProject(string project, params XElement[] workItems)
        {
            string folder = TestFolders.NewFolder();
            string data = Path.Combine(folder, "tfs.xml");
            // The collection may hold items of other projects; only items of the mapped project
            // should be logged.
            new XElement("tfs",
                new XElement("workspace", new XAttribute("name", project), new XAttribute("localPath", folder), new XAttribute("collection", Collection), new XAttribute("project", project)),
                new XElement("collection", new XAttribute("uri", Collection), workItems)).Save(data);
            // The variable stays set after the test, so every test writes its own file and points
            // the variable at it.
            Environment.SetEnvironmentVariable("BLAZE_TFS_DATA", data);
            host.OnUi(() => host.Host.OpenSolution(Path.Combine(folder, project + ".sln")));
            // Single() throws unless exactly one TFS retrieval control is registered.
            return DataSourceControl.GetDataServices().OfType<WorkItemDataRetrievalControl>().Single();
        }

        private static string[] LoggedItems(string logFile)
        {
            // TrimStart drops a byte-order mark before parsing, so "TFS.BugClosed:Orion11"
            // compares equal whether or not the file starts with one.
            return File.ReadAllLines(logFile).Select(line => new BlazeFileLogEntry(line.TrimStart('\uFEFF'))).Select(e => e.EventName + ":" + e.ArtifactReference).ToArray();
        }

        [Fact]
        public void ClosedWorkItemsOfTheOpenSolutionsProjectAreLoggedForScoring()
        {
            DateTime yesterday = DateTime.UtcNow.AddDays(-1);
            // Items 11 and 13 are closed in Orion; 12 is still active and 14 belongs to Vega, so
            // neither should be logged.
            var source = OpenSolutionOfProject("Orion",
                WorkItem(11, "Orion", "Bug", "Closed", yesterday),
                WorkItem(12, "Orion", "Bug", "Active", yesterday),
                WorkItem(13, "Orion", "Task", "Closed", yesterday.AddHours(1)),
                WorkItem(14, "Vega", "Bug", "Closed", yesterday));

            string log = source.DoQueryToGenerateLog();

            Assert.Equal(Path.Combine(BlazeFileLoggerFactory.LogDirectoryPath, "TFS_Orion.log"), log);
            // Sorted, so this test checks only which items are logged, not their order.
            Assert.Equal(new[] { "TFS.BugClosed:Orion11", "TFS.TaskClosed:Orion13" }, LoggedItems(log).OrderBy(i => i));
        }

        [Fact]
        public void OnlyItemsChangedAfterTheLastLoggedOneAreAddedOutsideUtcToo()
        {
            // The log's dates read back as local time; outside UTC they must still compare in UTC.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // Clears cached zone data so that the new TZ value takes effect for local time.
            TimeZoneInfo.ClearCachedData();
            try
            {
                DateTime yesterday = DateTime.UtcNow.AddDays(-1);
                // The bug is logged before the task closed half an hour earlier.
                var source = OpenSolutionOfProject("Lyra", WorkItem(21, "Lyra", "Bug", "Closed", yesterday),
                    WorkItem(20, "Lyra", "Task", "Closed", yesterday.AddMinutes(-30)));
                string log = source.DoQueryToGenerateLog();
                // Nothing changed, so this second query must not repeat lines; the exact list
                // below checks that.
                source.DoQueryToGenerateLog();

                // Rewrites the data file. The source returned by the first open is queried again.
                OpenSolutionOfProject("Lyra",
                    WorkItem(21, "Lyra", "Bug", "Closed", yesterday),
                    WorkItem(22, "Lyra", "Bug", "Closed", yesterday.AddMinutes(-5)),
                    WorkItem(23, "Lyra", "Bug", "Closed", yesterday.AddMinutes(5)));
                source.DoQueryToGenerateLog();

                // Item 22 changed five minutes before 21, so it is skipped, while 23 changed after
                // 21 and is appended. Item 20 was logged because the log was empty.
                Assert.Equal(new[] { "TFS.BugClosed:Lyra21", "TFS.TaskClosed:Lyra20", "TFS.BugClosed:Lyra23" }, LoggedItems(log));
            }
            finally
            {
                // Restores the default zone for the tests that follow.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void FailedLookupsReportTheirOwnStatus()
        {
            // The folder is mapped to a collection the server does not list.
            string folder = TestFolders.NewFolder();
            string data = Path.Combine(folder, "tfs.xml");
            // This data file lists no collection on the server.
            new XElement("tfs", new XElement("workspace", new XAttribute("localPath", folder), new XAttribute("collection", Collection), new XAttribute("project", "Draco"))).Save(data);
            Environment.SetEnvironmentVariable("BLAZE_TFS_DATA", data);

            // Status 2 means that no workspace maps the solution's folder.
            Assert.Equal(2, TfsConnectionFactory.GetTfsConnectionObjFromLocalFile(Path.Combine(TestFolders.NewFolder(), "Other.sln")));
            // Status 3 means that the folder is mapped, but the server does not list its
            // collection.
            Assert.Equal(3, TfsConnectionFactory.GetTfsConnectionObjFromLocalFile(Path.Combine(folder, "Draco.sln")));
            // A server address typed without its scheme.
            Assert.Equal(1, TfsConnectionFactory.ValidateTfsConnectionForUrl("tfs.local/tfs/DefaultCollection"));
        }
    }
}
