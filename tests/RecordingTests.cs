using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BlazeDataInterface;
using EnvDTE;
using EventRecordModel;
using blazeDBInterface;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    [Collection("Host")]
    public class RecordingTests
    {
        private readonly HostFixture recording;

        public RecordingTests(HostFixture recording)
        {
            this.recording = recording;
        }

        [Fact]
        public void CommandsBuildsAndDebuggerModesAreLogged()
        {
            // Registered first, so the host knows the command's name when it is executed.
            recording.Host.AddCommand("Edit.Paste", "{5EFC7975-14BC-11CF-9B2B-00AA00573819}", 26);
            recording.Host.ExecuteCommand("Edit.Paste");
            recording.Host.RaiseBuild(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
            recording.Host.EnterRunMode(dbgEventReason.dbgEventReasonGo);
            recording.Host.EnterBreakMode(dbgEventReason.dbgEventReasonBreakpoint);
            recording.Host.EnterDesignMode(dbgEventReason.dbgEventReasonStopDebugging);

            var log = recording.RotateAndRead();

            Assert.Contains(log, e => e.EventName == "Edit.Paste" && e.TypeName == "Immediate" && e.Class1 == "Edit");
            // Builds log the scope name as the artifact, and debugger modes log the reason's name.
            Assert.Contains(log, e => e.EventName == "Build.BuildBegin" && e.ArtifactReference == "vsBuildScopeSolution");
            Assert.Contains(log, e => e.EventName == "Build.BuildDone" && e.TypeName == "BuildDone");
            Assert.Contains(log, e => e.EventName == "Debug.Debug Run Mode" && e.ArtifactReference == "dbgEventReasonGo");
            Assert.Contains(log, e => e.EventName == "Debug.Debug Break Mode" && e.ArtifactReference == "dbgEventReasonBreakpoint");
            Assert.Contains(log, e => e.EventName == "Debug.Debug Design Mode" && e.ArtifactReference == "dbgEventReasonStopDebugging");
        }

        [Fact]
        public void WindowsDocumentsCaretJumpsAndScrollingAreLogged()
        {
            string document = Path.Combine(TestFolders.NewFolder(), "Program.cs");
            recording.Host.ActivateToolWindow("Solution Explorer");
            recording.Host.ActivateDocument(document);
            recording.Host.MoveCaret(document, 40, 10);
            recording.Host.MoveCaret(document, 41, 40);
            recording.Host.Scroll(document, 120, 40, 1000);

            var log = recording.RotateAndRead();

            Assert.Contains(log, e => e.EventName == "View.Solution Explorer" && e.ArtifactReference == "Solution Explorer");
            // Document windows log the SHA-1 of the caption, not the file name.
            var file = log.Single(e => e.EventName == "View.File");
            // SHA-1 is 20 bytes, written as 40 hex digits.
            Assert.Equal(40, file.ArtifactReference.Length);
            Assert.DoesNotContain(log, e => e.ArtifactReference != null && e.ArtifactReference.Contains("Program.cs"));
            // A jump of one line is not logged.
            Assert.Equal(file.ArtifactReference + "/40", log.Single(e => e.EventName == "View.OnChangeCaretLine").ArtifactReference);
            Assert.Equal(file.ArtifactReference + "/120:40", log.Single(e => e.EventName == "View.OnChangeScrollInfo").ArtifactReference);
        }

        [Fact]
        public void TestRunsAreLogged()
        {
            recording.Host.RunTests(new[] { new KeyValuePair<string, bool>("PassingTest", true) });
            // Each run is read from its own log, so the failure can be placed in the second run
            // only.
            var passed = recording.RotateAndRead();
            recording.Host.RunTests(new[] { new KeyValuePair<string, bool>("FailingTest", false) });
            var failed = recording.RotateAndRead();

            Assert.Contains(passed, e => e.EventName == "Test.Session.Start");
            Assert.Contains(passed, e => e.EventName == "Test.TestCase.End" && e.ArtifactReference == "PassingTest");
            Assert.DoesNotContain(passed, e => e.EventName == "Test.TestCase.Failed");
            Assert.Contains(failed, e => e.EventName == "Test.TestCase.Failed" && e.ArtifactReference == "FailingTest");
            Assert.Contains(failed, e => e.EventName == "Test.Session.End");
        }

        [Fact]
        public void StopAndStartFromTheMenuSwapTheCommandsAndLogSessionEndAndOneStart()
        {
            var package = new Guid("c3334371-fc73-4a29-95c7-1df3a6f9f1a3");
            string document = Path.Combine(TestFolders.NewFolder(), "Stopped.cs");
            recording.Host.ActivateDocument(document);
            // 0x102 stops recording and hides itself, and 0x100 starts it again.
            Assert.True(recording.Host.InvokeMenuCommand(package, 0x102));
            Assert.False(recording.Host.FindMenuCommand(package, 0x102).Visible);
            // Stopped, the editors no longer report caret jumps.
            recording.Host.MoveCaret(document, 77, 2);
            Assert.True(recording.Host.InvokeMenuCommand(package, 0x100));
            // The second start comes while recording is already on.
            Assert.True(recording.Host.InvokeMenuCommand(package, 0x100));
            Assert.True(recording.Host.FindMenuCommand(package, 0x102).Visible);
            Assert.False(recording.Host.FindMenuCommand(package, 0x100).Visible);
            // Start completes asynchronously, so the build is raised only once recording is
            // active.
            HostFixture.WaitFor(() => recording.Collector.DataCollectionIsActive);
            recording.Host.RaiseBuild(vsBuildScope.vsBuildScopeProject, vsBuildAction.vsBuildActionClean);

            var log = recording.RotateAndRead();

            Assert.Contains(log, e => e.EventName == "Blaze.Session.End");
            Assert.DoesNotContain(log, e => e.EventName == "View.OnChangeCaretLine" && e.ArtifactReference.EndsWith("/77"));
            Assert.Contains(log, e => e.EventName == "Blaze.Session.Start" && e.ArtifactReference.StartsWith("Visual Studio"));
            // A second start while recording does not hook every event twice.
            Assert.Single(log, e => e.EventName == "Build.BuildBegin" && e.ArtifactReference == "vsBuildScopeProject");
        }

        [Fact]
        public void AStopRightAfterAStartLeavesRecordingOff()
        {
            var package = new Guid("c3334371-fc73-4a29-95c7-1df3a6f9f1a3");
            Assert.True(recording.Host.InvokeMenuCommand(package, 0x102));
            // The recorder's setup task takes the scheduler of its caller; on a one-at-a-time
            // scheduler it runs only after the stop, as on a busy machine.
            EnvDTE80.DTE2 dte = recording.Host;
            Task.Factory.StartNew(() =>
            {
                recording.Collector.StartDataCollection(ref dte);
                recording.Collector.StopDataCollection();
            }, CancellationToken.None, TaskCreationOptions.None, new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler).Wait();
            // Gives the deferred setup task time to run, so the check shows it did not turn
            // recording back on.
            Thread.Sleep(1000);
            bool active = recording.Collector.DataCollectionIsActive;
            recording.Host.RaiseBuild(vsBuildScope.vsBuildScopeProject, vsBuildAction.vsBuildActionBuild);
            var log = recording.RotateAndRead();
            // Recording is restarted before the assertions, so a failure does not leave it off for
            // later tests.
            Assert.True(recording.Host.InvokeMenuCommand(package, 0x100));
            HostFixture.WaitFor(() => recording.Collector.DataCollectionIsActive);

            Assert.False(active);
            Assert.DoesNotContain(log, e => e.EventName == "Build.BuildBegin");
        }

        [Fact]
        public void TheCommandFileSkipsPlaceholderRowsAndABadRowLoadsNoEvents()
        {
            // The shipped file next to the assembly is overwritten here and restored in finally.
            string file = Path.Combine(Path.GetDirectoryName(typeof(EventMonitoringRegistry).Assembly.Location), "Configuration", "CommandGUIDs.xml");
            string shipped = File.ReadAllText(file);
            const string row = "<ItemRow><Name>{0}</Name><ID>{1}</ID><Guid>{2}</Guid><Class1>Edit</Class1><TypeID>Immediate</TypeID></ItemRow>";
            // One valid row, present in every load.
            string copy = string.Format(row, "Edit.Copy", "15", "{5EFC7975-14BC-11CF-9B2B-00AA00573819}");
            Func<string, List<EventLogConfiguration>> load = rows =>
            {
                File.WriteAllText(file, "<CommandGUIDs>" + copy + rows + "</CommandGUIDs>");
                return new EventMonitoringRegistry().LoadCommandFileToEventList();
            };
            try
            {
                // A row with "(null)" as its GUID is skipped, while the valid row still loads.
                Assert.Equal(new[] { "Edit.Copy" }, load(string.Format(row, "Edit.Unknown", "1", "(null)")).Select(e => e.Name));
                // As with malformed XML, a row without a numeric ID or a child element loads nothing.
                Assert.Empty(load(string.Format(row, "Edit.Cut", "sixteen", "{5EFC7975-14BC-11CF-9B2B-00AA00573819}")));
                Assert.Empty(load("<ItemRow><Name>Edit.Cut</Name><ID>16</ID></ItemRow>"));
            }
            finally
            {
                // Deleted first, since a failed load may leave the file open for reading.
                File.Delete(file);
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void EveryTwoHundredEventsStartANewLogWithoutLosingAny()
        {
            // Starting from a fresh log, 200 events must cause exactly one new log.
            Session.CreateNewLogFile(false);
            string first = BlazeFileLoggerFactory.blazeLogFileName;
            int created = 0;
            EventHandler onCreated = (s, e) => created++;
            // Subscribed after the fresh log is made, so only the rotation is counted. It is
            // removed in finally, since the event outlives the test.
            Session.SessionLogFileCreatedEvent += onCreated;
            try
            {
                // Over a second, so the next log's name, stamped to the second, differs from the
                // first.
                Thread.Sleep(1100);
                // The new log starts the package's points flow, which folds the first into the aggregate.
                recording.RunPointsFlow(first, () =>
                {
                    for (int i = 1; i <= 200; i++)
                    {
                        new EventLogConfiguration { Name = "Rotation." + i, TypeName = "Immediate", Class1 = "Test" }.ToLog();
                    }
                });
            }
            finally
            {
                Session.SessionLogFileCreatedEvent -= onCreated;
            }

            Assert.Equal(1, created);
            Assert.NotEqual(first, BlazeFileLoggerFactory.blazeLogFileName);
            var names = File.ReadAllLines(LogUploadControl.AggregateFileName).Select(line => new BlazeFileLogEntry(line.TrimStart('\uFEFF')).EventName).ToList();
            // All 200 events appear in order, so none were lost across the switch of logs.
            Assert.Equal(Enumerable.Range(1, 200).Select(i => "Rotation." + i), names.Where(n => n.StartsWith("Rotation.")));
        }

        [Fact]
        public void ScoringATeamLogLeavesNewEventsUnderTheUsersUuid()
        {
            string teamLog = Path.Combine(TestFolders.NewFolder(), "Jenkins.log");
            File.WriteAllText(teamLog, "2026-11-01 12:00:00Z,3,http://127.0.0.1:18532/job/Green/,Build,{\"status\":\"SUCCESS\"},Jenkins" + Environment.NewLine);
            // A team log carries a team id in the uuid field. Scoring it must not change the uuid
            // put on new events.
            new LogFilePointsCalculator().GetStatisticsForLogFile(teamLog);

            new EventLogConfiguration { Name = "Edit.Cut", TypeName = "Immediate", Class1 = "Edit" }.ToLog();

            Assert.Contains(recording.RotateAndRead(), e => e.EventName == "Edit.Cut" && e.uuid == recording.ViewModel.Uuid);
        }

        [Fact]
        public void RepeatsWithinASecondMergeAndLaterRepeatsAreKept()
        {
            var cache = new EventLogCache();
            var start = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
            // 0 and 0.4 s fall within one second and merge, while the repeats at 60.4 and 120.9 s
            // are kept.
            foreach (double seconds in new[] { 0, 0.4, 60.4, 120.9 })
            {
                cache.LoadEvent(new EventLogConfiguration { Name = "Edit.Undo", TypeName = "Immediate", EventDate = start.AddSeconds(seconds) });
            }
            // Writes out the events still held in the cache.
            cache.FlushCache();

            // Times read back to the whole second, so 120.9 s comes back as 120 s and the expected
            // times are exact minutes.
            var undo = recording.RotateAndRead().Where(e => e.EventName == "Edit.Undo").Select(e => e.EventDate.ToUniversalTime()).ToList();
            // The first two are one burst: only its latest is written.
            Assert.Equal(new[] { start, start.AddMinutes(1), start.AddMinutes(2) }, undo);
        }
    }
}
