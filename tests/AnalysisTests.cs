/*
 * Checks the log analyses behind the charts on one shared log of twenty events, spread over two
 * days a month apart. Each load reads the log at a given level, cleans it and then cuts it into
 * sessions, always in that order. The sessions are cut three ways: at each Build.BuildBegin, by
 * day, and by a fixed event count. The ratio and category tests then read their per-session
 * figures from the cut at each build.
 */
using System;
using System.IO;
using System.Linq;
using blazeDBInterface;
using LogDataAnalysisTools;
using LogDataAnalysisTools.LogDataStore;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The analyses part 006's charts draw, on a session log prepared as the chart window does:
    /// classified, cleaned, cut into sessions at each build.
    /// </summary>
    public class AnalysisTests
    {
        // Parsing a line sets log4net's global uuid property to the line's uuid.
        private const string User = "6a9c1b3e-2f4d-4c7a-9b1e-0d2f3a4b5c6d";
        private static readonly string[] Events =
        {
            "2026-12-13 10:00:00Z,Edit.GoToDefinition,src/A.cs/12:4", "2026-12-13 10:01:00Z,Edit.Paste,src/A.cs/13:1",
            "2026-12-13 10:02:00Z,Edit.Delete,src/A.cs/14", "2026-12-13 10:03:00Z,View.OnChangeCaretLine,src/A.cs/20",
            "2026-12-13 10:04:00Z,Edit.Find,(null)",
            "2026-12-13 10:05:00Z,Build.BuildBegin,MySolution.sln", "2026-12-13 10:06:00Z,Build.BuildDone,MySolution.sln",
            "2026-12-13 10:07:00Z,View.CodeNavigationWindow,(null)", "2026-12-13 10:07:01Z,View.File,src/B.cs/5",
            "2026-12-13 10:07:02Z,View.OnChangeCaretLine,src/B.cs/6", "2026-12-13 10:08:30Z,Edit.Paste,src/B.cs/7:2",
            "2026-12-13 10:09:00Z,Edit.Find,(null)",
            // A month later, on the same day of the month.
            "2027-01-13 09:00:00Z,Build.BuildBegin,MySolution.sln", "2027-01-13 09:01:00Z,Build.BuildDone,MySolution.sln",
            "2027-01-13 09:02:00Z,Debug.Start,(null)", "2027-01-13 09:03:00Z,Edit.Paste,src/A.cs/30",
            "2027-01-13 09:04:00Z,Edit.Paste,src/A.cs/31", "2027-01-13 09:05:00Z,Edit.Delete,src/A.cs/32",
            "2027-01-13 09:06:00Z,Edit.GoToDefinition,src/C.cs/3", "2027-01-13 09:07:00Z,View.File,src/A.cs/33",
        };

        /// <summary>
        /// The static initializer runs once, so the log and the classification cache are written
        /// once and every test reads the same file.
        /// </summary>
        private static readonly string LogPath = WriteLog();

        /// <summary>
        /// Writes the session log, and the classification cache the connector reads when no
        /// database answers.
        /// </summary>
        private static string WriteLog()
        {
            TestData.WriteClassificationCache();
            string path = Path.Combine(TestFolders.NewFolder(), "session.log");
            // Each "date,name,artifact" entry becomes date, the fixed uuid, name, "Immediate",
            // artifact and the part of the name before its first dot as the category, so
            // "Edit.Paste" gets "Edit". No artifact holds a comma, so the split always gives three
            // parts.
            File.WriteAllLines(path, Events.Select(e => e.Split(',')).Select(e =>
                string.Join(",", e[0], User, e[1], "Immediate", e[2], e[1].Split('.')[0])));
            return path;
        }

        private static LogDataCollection Load(int level, LogDataCollection.sequenceType type = LogDataCollection.sequenceType.EventName, string delimiter = "Build.BuildBegin", int count = 1000)
        {
            LogDataCollection LDC = new LogDataAnalysis().GetLogDataCollection();
            LDC.InitializeFromFile(LogPath, level);
            LDC.CleanBlazeLogData();
            // The count only shapes the EventCount cut, where it is the size of each session.
            LDC.GenerateSequencesInLogDataCollection(type, delimiter, count);
            return LDC;
        }

        private static int[] SessionSizes(LogDataCollection LDC)
        {
            // Counts the rows for each SequenceValue in value order, so the array lists session
            // sizes from the first session on.
            return LDC.LogDataAsList.GroupBy(r => r.SequenceValue).OrderBy(g => g.Key).Select(g => g.Count()).ToArray();
        }

        /// <summary>
        /// The 20 written lines come to 18 in every cut, so cleaning drops two. The cut at each
        /// build shows both come from the middle session, whose seven lines leave 5. By day, the
        /// first day keeps 10 of its 12 lines and the second keeps all 8. A count of 4 cuts the 18
        /// into 4, 4, 4, 4 and 2.
        /// </summary>
        [Theory]
        [InlineData(LogDataCollection.sequenceType.EventName, "Build.BuildBegin", 1000, new[] { 5, 5, 8 })]
        [InlineData(LogDataCollection.sequenceType.Day, null, 1000, new[] { 10, 8 })]
        [InlineData(LogDataCollection.sequenceType.EventCount, null, 4, new[] { 4, 4, 4, 4, 2 })]
        public void SequencingCutsTheCleanedLogIntoSessions(LogDataCollection.sequenceType type, string delimiter, int count, int[] sizes)
        {
            LogDataCollection LDC = Load(1, type, delimiter, count);
            Assert.Equal(sizes, SessionSizes(LDC));
            // One less than the number of sessions, which fits sequence values counted from 0, as
            // the regrouping test's first row shows.
            Assert.Equal(sizes.Length - 1, LDC.SessionSequenceCount);
            // Only the cut at each build has a delimiter, and its first session starts at the
            // log's first line, which is why it is skipped.
            if (delimiter != null)
            {
                // The delimiter event is the first event of the session it opens.
                Assert.All(LDC.LogDataAsList.GroupBy(r => r.SequenceValue).Skip(1), session => Assert.Equal(delimiter, session.First().EventName));
            }
        }

        [Fact]
        public void RegroupingALoadedLogMatchesLoadingItSoGrouped()
        {
            // The charts regroup their loaded log when another grouping is picked.
            LogDataCollection LDC = Load(1);
            LDC.GenerateSequencesInLogDataCollection(LogDataCollection.sequenceType.Day, null, 1000);
            Func<LogDataCollection, string[]> parts = c => c.LogDataAsList.Select(r => string.Join(",", r.SequenceValue, r.ArtifactReference, r.ArtifactLineNum, r.ArtifactNewVisitIndicator)).ToArray();
            Assert.Equal("0,src/A.cs,12,1", parts(LDC)[0]);
            Assert.Equal(parts(Load(1, LogDataCollection.sequenceType.Day, null)), parts(LDC));
        }

        [Fact]
        public void EditRatioIsEditsPerNavigationEvent()
        {
            // Session 1 has two edits over three navigation events, giving 2/3. Session 3 has
            // three edits over GoToDefinition and View.File, giving 1.5. The middle session's one
            // Paste over two navigation events gives 0.5.
            var ratios = new LogDataAnalysis().GetLogDataSequencedAnalysis().CalcEditRatio(Load(1));
            Assert.Equal(new[] { 2.0 / 3, 0.5, 1.5 }, ratios.Select(r => r.sequenceValue));
        }

        [Fact]
        public void NavigationRatioIsTheStructuredShareAndIsSmoothedForTheTrend()
        {
            var analysis = new LogDataAnalysis().GetLogDataSequencedAnalysis();
            Assert.Equal(new[] { 1.0 / 3, 0.5, 0.5 }, analysis.CalcNavRatioForEachSession(Load(1)).Select(r => r.sequenceValue));
            // Takes no collection, so it must read the ratios left on this analysis object by the
            // call above, and the two calls must run in this order. From three sessions it gives
            // one value, equal to their mean: (1/3 + 1/2 + 1/2) / 3 = 4/9.
            Assert.Equal(4.0 / 9, analysis.SmoothValuePerSequence(20, 50).Single().sequenceValue, 12);
        }

        [Fact]
        public void CategoryDataHasEveryCategoryForEachOfTheLastSessions()
        {
            LogDataCollection LDC = Load(2);
            var analysis = new LogDataAnalysis().GetLogDataSequencedAnalysisByCategory();

            // Asking for 50 sessions when only three exist returns all three. Each category gets a
            // row in each session even at zero, as Debug's 0, 0, 1 shows.
            var all = analysis.GenerateSessionByCategoryData(LDC, 50, 2).ToList();
            Assert.Equal(new[] { "Navigation", "Edit", "Build", "Debug" }, all.Select(r => r.Category).Distinct());
            Assert.Equal(new[] { 2, 1, 3 }, all.Where(r => r.Category == "Edit").OrderBy(r => r.sequenceNum).Select(r => r.sequenceCount));
            Assert.Equal(new[] { 0, 0, 1 }, all.Where(r => r.Category == "Debug").OrderBy(r => r.sequenceNum).Select(r => r.sequenceCount));
            // The minutes up to each event's successor, seconds included.
            Assert.Equal(new[] { 3.0, 6.5, 1.0 }, all.Where(r => r.Category == "Navigation").OrderBy(r => r.sequenceNum).Select(r => Math.Round(r.sequenceValue, 9)));

            // Asking for the last two sessions keeps sequence numbers 1 and 2 and drops session 0.
            var lastTwo = analysis.GenerateSessionByCategoryData(LDC, 2, 2);
            Assert.Equal(new[] { 1, 2 }, lastTwo.Select(r => r.sequenceNum).Distinct().OrderBy(n => n));
        }
    }
}
