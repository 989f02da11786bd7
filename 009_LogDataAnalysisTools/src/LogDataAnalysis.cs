/*
 * Turns a tool event log into per-record analysis data, and a team build log into contest points.
 * Log lines become classified records that may be filtered through an event classification table,
 * then sorted by uuid and event date. The cleanup pass and the sequencing pass both rely on that
 * order, so they walk each uuid's records in time. Sequencing stamps each record with a session
 * number, a capped gap to the next event and the window it touched; the by-category analysis reads
 * these to emit rows. Build points take a separate path over team log entries grouped by team and
 * artifact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using blazeDBInterface;
using System.Diagnostics;
using System.IO;
using LogFileControl;
using LogDataAnalysisTools.LogDataStore;
using LogDataAnalysisTools.AnalysisTools;

namespace LogDataAnalysisTools
{
    /// <summary>
    /// Every getter builds a new object, so a caller that needs one collection across several steps
    /// must keep the instance it got.
    /// </summary>
    public class LogDataAnalysis : ILogDataAnalysis
    {
        public LogDataAnalysis()
        {
        }

        public LogDataAnalysisTools.LogDataStore.LogDataCollection GetLogDataCollection()
        {
            return new LogDataCollection();
        }

        public LogDataAnalysisTools.AnalysisTools.LogDataSequencedAnalysis GetLogDataSequencedAnalysis()
        {
            return new LogDataSequencedAnalysis();
        }

        public LogDataAnalysisTools.AnalysisTools.LogDataSequecncedAnalysisByCategory GetLogDataSequencedAnalysisByCategory()
        {
            return new LogDataSequecncedAnalysisByCategory();
        }
    }

    namespace LogDataStore
    {
        /// <summary>
        /// Extends a parsed log entry with the values that sequencing fills in: the time gap, the
        /// session number, the source line number and the window-change flag.
        /// </summary>
        public class EventLogAnalysisRecord : BlazeFileLogEntry
        {
            /// <summary>
            /// Set by sequencing to the gap from this record to the next record of the same uuid,
            /// capped at five minutes; a uuid with a single record keeps a one-second placeholder.
            /// </summary>
            private System.TimeSpan _ET;

            /// <summary>
            /// Session number copied from SessionSequenceCount at the moment sequencing reaches
            /// this record.
            /// </summary>
            private int _SequenceValue;

            private int _artifactLineNum;
            /// <summary>
            /// 1 when this record's window differs, ignoring case, from the last window seen in the
            /// walk, otherwise 0; the last window is not reset when the uuid changes.
            /// </summary>
            private int _artifactNewVisitIndicator;


            public EventLogAnalysisRecord() : base()
            { }

            public EventLogAnalysisRecord(String line) : base(line)
            { }

            public System.TimeSpan ET
            {
                get { return this._ET; }
                set { this._ET = value; }
            }

            public int SequenceValue
            {
                get { return this._SequenceValue; }
                set { this._SequenceValue = value; }
            }

            public int ArtifactLineNum
            {
                get { return this._artifactLineNum; }

                set { _artifactLineNum = value; }
            }

            public int ArtifactNewVisitIndicator
            {
                get { return this._artifactNewVisitIndicator; }
                set { this._artifactNewVisitIndicator = value; }
            }

            // The artifact reference as logged, kept once sequencing has replaced
            // ArtifactReference with its window name.
            internal String LoggedArtifactReference { get; set; }

            public override string ToString()
            {
                System.Text.StringBuilder recAsCsv = new System.Text.StringBuilder();
                recAsCsv.Append(this.ET.TotalDays.ToString());
                recAsCsv.Append("," + this.SequenceValue.ToString());
                recAsCsv.Append("," + this.ArtifactLineNum.ToString());
                return recAsCsv.ToString();
            }
        }

        /// <summary>
        /// Adds a classification level and points to the analysis record; the classification text
        /// itself lives in the inherited Class1.
        /// </summary>
        public class EventLogClassifiedRecord : EventLogAnalysisRecord
        {
            private int? _Level;
            private int? _Points;

            public EventLogClassifiedRecord() : base()
            { }

            public EventLogClassifiedRecord(String line) : base(line)
            { }

            /// <summary>
            /// Level and Points read as 0 when they were never set, so readers never get null
            /// despite the nullable type.
            /// </summary>
            public int? Level
            {
                get { return this._Level??0; }
                set { this._Level = value; }
            }

            public int? Points
            {
                get { return this._Points ?? 0; }
                set { this._Points = value; }
            }

            /// <summary>
            /// Reading or writing Classification reads or writes Class1, so both names always hold
            /// the same value.
            /// </summary>
            public String Classification
            {
                get { return this.Class1; }
                set { this.Class1 = value; }
            }

        }

        /// <summary>
        /// Holds the imported records. Expected use is InitializeFromFile first, then optionally
        /// CleanBlazeLogData and GenerateClassificationData, then
        /// GenerateSequencesInLogDataCollection, which refuses to run before the import has set
        /// IsLogDataReady.
        /// </summary>
        public class LogDataCollection
        {
            public bool IsLogDataReady;
            public bool SequenceDataIsReady { get; set; }
            public int SessionSequenceCount { get; set; }
            public List<EventLogClassifiedRecord> LogDataAsList;

            /// <summary>
            /// Shared singleton instance; it is set to null when its initialization runs out of
            /// memory, and GenerateClassificationData then does nothing.
            /// </summary>
            private EventClassificationTableConnector eventClassificationTable;

            public LogDataCollection()
            {
                IsLogDataReady = false;
                this.eventClassificationTable = EventClassificationTableConnector.Instance;
            }

            /// <summary>
            /// Initializes the classification table before importing, because this import
            /// classifies each record and keeps only those with a real classification at the given
            /// level.
            /// </summary>
            public void InitializeFromFile(String filepath, int ClassificationLevel)
            {
                try
                {
                    eventClassificationTable.Initialize();
                }
                catch (OutOfMemoryException exception)
                {
                    this.eventClassificationTable = null;
                }

                this.LogDataAsList = ImportLogDataCollectionFromFile(filepath, ClassificationLevel);
                this.IsLogDataReady = true;
            }

            /// <summary>
            /// Keeps every record that has a usable event name, without looking up classifications;
            /// GenerateClassificationData can add them afterwards.
            /// </summary>
            public void InitializeFromFile(String filepath)
            {
                this.LogDataAsList = ImportLogDataCollectionFromFile(filepath);
                this.IsLogDataReady = true;
            }

            /// <summary>
            /// Reads the file line by line and parses each line into a record. The file is opened
            /// with FileShare.ReadWrite so it can be read while another writer holds it. A line
            /// whose parse throws IndexOutOfRangeException is skipped. An IOException is written to
            /// the console and rethrown. A null file name yields an empty list.
            /// </summary>
            private List<EventLogClassifiedRecord> ImportLogDataCollectionFromFile(String fileName, int ClassificationLevel)
            {
                List<EventLogClassifiedRecord> collector;
                try
                {
                    collector = new List<EventLogClassifiedRecord>();
                }
                catch (OutOfMemoryException exception)
                {
                    collector = null;
                }
                if (fileName != null)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                string logline;
                                while ((logline = sr.ReadLine()) != null)
                                {
                                    try
                                    {
                                        EventLogClassifiedRecord eventLogData;
                                        try
                                        {
                                            eventLogData = new EventLogClassifiedRecord(logline);
                                        }
                                        catch (OutOfMemoryException exp)
                                        {
                                            eventLogData = null;
                                        }
                                        // Records with no event name, or with the literal text
                                        // "(null)", are dropped before classification.
                                        if (eventLogData.EventName != null && !eventLogData.EventName.Equals("(null)"))
                                        {
                                            eventLogData.Classification = this.eventClassificationTable.GetClassification(eventLogData.EventName, ClassificationLevel);
                                            eventLogData.Points = this.eventClassificationTable.GetPoints(eventLogData.EventName, ClassificationLevel);
                                            // Only events the table classifies at this level,
                                            // other than "NA", stay in the collection.
                                            if (eventLogData.Classification != null && eventLogData.Classification != "NA")
                                            {
                                                collector.Add(eventLogData);
                                            }
                                        }
                                    }
                                    catch (IndexOutOfRangeException exp)
                                    { }
                                    catch (OutOfMemoryException exp)
                                    {
                                        Console.WriteLine("Out of memory initializing from log file");
                                    }
                                }
                            }
                        }
                    }
                    catch (IOException exp)
                    {
                        Console.WriteLine("IO Exception on stream reader " + exp.ToString());
                        throw;
                    }
                }
                // Stable sort by uuid, then by event date, so records with equal keys keep their
                // file order; cleanup and sequencing depend on each uuid's records being adjacent
                // and in time order.
                return collector.OrderBy(element => element.uuid).ThenBy(element => element.EventDate).ToList();
            }

            /// <summary>
            /// Same read loop as the classifying overload, but each record keeps whatever
            /// classification the line parse produced.
            /// </summary>
            private List<EventLogClassifiedRecord> ImportLogDataCollectionFromFile(String fileName)
            {
                List<EventLogClassifiedRecord> collector;
                try
                {
                    collector = new List<EventLogClassifiedRecord>();
                }
                catch (OutOfMemoryException exception)
                {
                    collector = null;
                }
                if (fileName != null)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                string logline;
                                while ((logline = sr.ReadLine()) != null)
                                {
                                    try
                                    {
                                        EventLogClassifiedRecord eventLogData = new EventLogClassifiedRecord(logline);
                                        if (eventLogData.EventName != null && !eventLogData.EventName.Equals("(null)"))
                                        {
                                            collector.Add(eventLogData);
                                        }
                                    }
                                    catch (IndexOutOfRangeException exp)
                                    { }
                                    catch (OutOfMemoryException exp)
                                    {
                                        Console.WriteLine("Out of memory initializing from log file");
                                    }
                                }
                            }
                        }
                    }
                    catch (IOException exp)
                    {
                        Console.WriteLine("IO Exception on stream reader " + exp.ToString());
                        throw;
                    }
                }
                return collector.OrderBy(element => element.uuid).ThenBy(element => element.EventDate).ToList();
            }

            /// <summary>
            /// Re-classifies every record at the given level and sets Level and Points. Unlike the
            /// classifying import, it keeps records that come out null or "NA".
            /// </summary>
            public void GenerateClassificationData(int classificationLevel)
            {
                if (this.eventClassificationTable != null && this.LogDataAsList != null)
                {
                    foreach (EventLogClassifiedRecord eventlogrec in this.LogDataAsList)
                    {
                        eventlogrec.Classification = this.eventClassificationTable.GetClassification(eventlogrec.EventName, classificationLevel);
                        eventlogrec.Level = classificationLevel;
                        eventlogrec.Points = this.eventClassificationTable.GetPoints(eventlogrec.EventName, classificationLevel);
                    }
                }
            }

            /// <summary>
            /// Maps a trigger event name to the follow-up events that are dropped when they come
            /// right after it, in that order. An empty array means that immediate repeats of the
            /// trigger itself are dropped.
            /// </summary>
            public void CleanBlazeLogData()
            {
                Dictionary<String, String[]> EventSequenceCleanup = new Dictionary<string, string[]>();
                EventSequenceCleanup.Add("View.CodeNavigationWindow", new String[] { "View.File", "View.OnChangeCaretLine" });
                EventSequenceCleanup.Add("Tools.NavObjectClicked", new String[] { "View.File", "View.OnChangeCaretLine" });
                EventSequenceCleanup.Add("TSqlEditorDatabaseCombo", new String[] { });
                filterEventRecordSequences(EventSequenceCleanup);
            }

            /// <summary>
            /// Makes one pass as a small state machine: analyzeFIrstEvent is the active trigger and
            /// cleanCount is how many expected follow-ups have matched so far. With the trigger
            /// CodeNavigationWindow followed by View.File, View.OnChangeCaretLine and View.File,
            /// the trigger is kept, the next two are dropped and the second View.File is kept
            /// because the list is used up.
            /// </summary>
            private void filterEventRecordSequences(Dictionary<String, String[]> EventSequenceCleanup)
            {
                int count = 0;
                int cleanCount = 0;
                if (this.LogDataAsList != null)
                {
                    List<EventLogClassifiedRecord> cleanedEvents = new List<EventLogClassifiedRecord>();
                    EventLogClassifiedRecord analyzeFIrstEvent = null;
                    foreach (EventLogClassifiedRecord eventRec in this.LogDataAsList)
                    {
                        count++;
                        if (analyzeFIrstEvent != null)
                        {
                            // First element is found in filter list
                            // Need to determine if the current element matches active cleanup list
                            if (EventSequenceCleanup.ContainsKey(analyzeFIrstEvent.EventName))
                            {
                                String[] cleanupList = EventSequenceCleanup[analyzeFIrstEvent.EventName];
                                if (cleanupList.Length == 0)
                                {
                                    // For an empty follow-up list, a repeat of the trigger is
                                    // dropped and becomes the new active trigger, so a run of
                                    // three equal combo events keeps only the first.
                                    if (analyzeFIrstEvent.EventName.Equals(eventRec.EventName))
                                    {
                                        analyzeFIrstEvent = eventRec;
                                        continue;

                                    }
                                }
                                else
                                {
                                    // Follow-ups must match strictly in order. The first event
                                    // that does not match ends the cleanup, is itself kept and may
                                    // start a new trigger.
                                    if (cleanCount < cleanupList.Length)
                                    {
                                        if (eventRec.EventName.Equals(cleanupList[cleanCount]))
                                        {
                                            cleanCount++;
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        // If function reaches this point the entry sequene is not valid
                        analyzeFIrstEvent = null;
                        cleanCount = 0;
                        // Determine if this element starts a new sequence
                        if (eventRec.EventName != null && EventSequenceCleanup.ContainsKey(eventRec.EventName))
                        {
                            analyzeFIrstEvent = eventRec;
                        }
                        // Every event that reaches this point is kept, including the trigger
                        // itself.
                        cleanedEvents.Add(eventRec);
                    }
                    // The filtered list replaces the old one and keeps the original record order.
                    this.LogDataAsList = cleanedEvents;
                }
            }

            /// <summary>
            /// Selects the rule by which a new session starts within one uuid; a change of uuid
            /// always starts one.
            /// </summary>
            public enum sequenceType { Day, EventName, EventCount, ClassEdit }

            /// <summary>
            /// Walks a sorted view of the records; LogDataAsList itself is not reordered.
            /// SessionSequenceCount starts at 0 and grows at each uuid change and at each boundary
            /// of the chosen type, and every record gets the current value. The same pass fills ET,
            /// ArtifactLineNum and the visit flag, and replaces ArtifactReference with its window
            /// name.
            /// </summary>
            public void GenerateSequencesInLogDataCollection(sequenceType seqTypeValue, string SequenceDelimiterNameString = "Build.BuildDone", int sessionEventCountDelimiter = 1000)
            {
                this.SessionSequenceCount = 0;
                int localSessionCounter = 0;
                // Caps each gap so idle time counts for at most five minutes: a 20-minute gap
                // gives an ET of 5 minutes.
                TimeSpan thresholdInterval = new System.TimeSpan(0,5,0);
                EventLogClassifiedRecord priorLogdata = null;
                String artifactRef = null;
                String priorArtifactRef = null;
                if (this.LogDataAsList != null && this.IsLogDataReady)
                {
                    // Reads false while the pass runs and true only after every record has been
                    // stamped.
                    this.SequenceDataIsReady = false;
                    foreach (EventLogClassifiedRecord logdata in this.LogDataAsList.OrderBy(a => a.uuid).ThenBy(b => b.EventDate))
                    {
                        logdata.ArtifactNewVisitIndicator = 0;
                        String window;
                        int lineNum;
                        // A repeated sequencing parses the reference as logged, not the window
                        // name an earlier one left.
                        if (logdata.LoggedArtifactReference != null)
                            logdata.ArtifactReference = logdata.LoggedArtifactReference;
                        if (LogDataCollection.ExtractArtifactReferenceParts(logdata, out window, out lineNum))
                        {
                            logdata.ArtifactLineNum = lineNum;
                            logdata.LoggedArtifactReference = logdata.ArtifactReference;
                            logdata.ArtifactReference = window;
                            // artifactRef tracks the current window across the whole walk. The
                            // first window parsed, and each later change of window ignoring case,
                            // sets the visit flag to 1.
                            if (artifactRef != null)
                            {
                                if (!string.Equals(artifactRef, window, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    logdata.ArtifactNewVisitIndicator = 1;
                                    artifactRef = window;
                                }
                            }
                            else
                            {
                                artifactRef = window;
                                logdata.ArtifactNewVisitIndicator = 1;
                            }
                        }
                        if (priorLogdata != null)
                        {
                            // On a uuid change the record count of the previous uuid is printed, a
                            // new session starts and the per-uuid counter restarts. The new record
                            // gets a one-second ET until its next record of the same uuid replaces
                            // it.
                            if (logdata.uuid != priorLogdata.uuid)
                            {
                                Console.WriteLine("{0} has {1} records", priorLogdata.uuid, localSessionCounter);
                                SessionSequenceCount++;
                                localSessionCounter = 0;
                                priorLogdata = logdata;
                                priorLogdata.ET = new TimeSpan(0,0,1);
                            }
                            else
                            {
                                // The gap is stored on the earlier record, so each record's ET is
                                // the time until the following event.
                                priorLogdata.ET = logdata.EventDate - priorLogdata.EventDate;
                                if(priorLogdata.ET > thresholdInterval)
                                {
                                    priorLogdata.ET = thresholdInterval;
                                }
                                switch (seqTypeValue)
                                {
                                    case sequenceType.Day:
                                        {
                                            // The whole date is compared: each calendar day is
                                            // a session of its own.
                                            if (priorLogdata.EventDate.Date != logdata.EventDate.Date)
                                            { SessionSequenceCount++;  }
                                            break;
                                        }
                                    case sequenceType.EventCount:
                                        // localSessionCounter is the zero-based position of this
                                        // record within its uuid. With the default of 1000,
                                        // records at positions 1000, 2000 and so on open new
                                        // sessions. A delimiter of 0 throws DivideByZeroException.
                                        if (localSessionCounter % sessionEventCountDelimiter == 0)
                                        { SessionSequenceCount++;  }
                                        break;
                                    case sequenceType.EventName:
                                        // The delimiter event itself gets the new session number,
                                        // since the count rises before this record is stamped; the
                                        // comparison is ordinal.
                                        if (logdata.EventName == SequenceDelimiterNameString)
                                        { SessionSequenceCount++;  }
                                        break;
                                    case sequenceType.ClassEdit:
                                        // An Edit record starts a new session only when it is the
                                        // record that switched windows, giving a flag of 1, and
                                        // its window differs, by ordinal comparison, from the
                                        // window at the previous Edit record.
                                        if (logdata.Classification == "Edit")
                                        { 
                                            if (artifactRef != priorArtifactRef)
                                                SessionSequenceCount += logdata.ArtifactNewVisitIndicator;
                                            priorArtifactRef = artifactRef;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        logdata.SequenceValue = this.SessionSequenceCount;
                        priorLogdata = logdata;
                        localSessionCounter++;
                    }
                    this.SequenceDataIsReady = true;
                }
                else
                { Console.WriteLine("SessionLogData was null or not ready when GenerateSessionSequenceLogField called");}
            }

            private static bool ExtractArtifactReferenceParts(EventLogClassifiedRecord element, out string windowName, out int lineNum)
            {
                bool result = false;    // windowname indicator
                lineNum = 0;

                if (String.IsNullOrEmpty(element.ArtifactReference) || element.ArtifactReference.Equals("(null)"))
                {
                    windowName = null;
                    if (element.TypeName.Equals("WindowActivated"))
                    {
                        string[] parts = element.EventName.Split('.');
                        if (parts.Length == 3)
                        {
                            windowName = parts[1] + "." + parts[2];
                            result = true;
                        }
                    }
                }
                else
                {
                    String[] parts = element.ArtifactReference.Split('/');
                    if (parts.Length > 1)
                    {
                        result = true;
                        // WindowName is considered the first multple elements split by the string in element.ArtifactReference
                        String last = parts.Last();
                        if (parts.Length == 2)
                            windowName = parts[0];
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(parts[0]);
                            for (int i = 1; i < parts.Length - 1; i++)
                                sb.Append("/" + parts[i]);
                            windowName = sb.ToString();
                        }
                        // A last part with no colon, or with a colon at position 0, is parsed
                        // whole; when TryParse fails, lineNum is left at 0.
                        if (last != null && last.IndexOf(':') > 0)
                            Int32.TryParse(last.Substring(0, last.IndexOf(':')), out lineNum);
                        else
                            Int32.TryParse(last, out lineNum);
                    }
                    else if (parts[0].Contains('.'))
                    {
                        result = true;
                        windowName = parts[0];
                    }
                    else
                        windowName = null;
                }
                return result;
            }
        }
    }

    namespace AnalysisTools
    {
        using LogDataAnalysisTools.LogDataStore;
        /// <summary>
        /// Awards contest points from a team build log. Each team's and artifact's builds are
        /// walked in time order while build-success and test-pass streaks are tracked, and every
        /// build that lies inside the contest window and has reached a streak threshold is paid
        /// for.
        /// </summary>
        public class BuildPointsCalculator
        {
            /// <summary>
            /// Both streaks are compared with buildSuccessCountThreshold. With a threshold of 3,
            /// builds S,S,S,S,F give streak values 1,2,3,4,0, so the third and fourth builds each
            /// earn pointsPerBuildSequence when they fall inside the window. Points are paid per
            /// qualifying build, not per streak.
            /// </summary>
            public Dictionary<int, int> GetTeamPointsForBuilds(String logFilePath, ContestList selectedContest, int buildSuccessCountThreshold, int pointsPerBuildSequence, double passRateTarget, int pointsPerTestSequence)
            {
                Dictionary<int, int> returnVal = new Dictionary<int, int>();
                Dictionary<int?, Dictionary<String, List<TeamLog>>> logsByTeamAndArtifact = this.InitializeFromLogFile(logFilePath);
                if (logsByTeamAndArtifact.Count > 0)
                {
                    foreach (int teamid in logsByTeamAndArtifact.Keys)
                    {
                        if (!returnVal.ContainsKey(teamid))
                            returnVal.Add(teamid, 0);
                        foreach (String artifactid in logsByTeamAndArtifact[teamid].Keys)
                        {
                            int correctCount = 0;
                            int succeedCount = 0;
                            List<DateTime?> correctDates = new List<DateTime?>();
                            List<DateTime?> succeedDates = new List<DateTime?>();
                            // Ordering by HasValue puts entries without a timestamp first. They
                            // still move the streaks but are never counted, because only dated
                            // entries pass the window filter.
                            foreach (TeamLog teamLog in logsByTeamAndArtifact[teamid][artifactid].OrderBy(l => l.Timestamp.HasValue).ThenBy(l => l.Timestamp))
                            {
                                DRAVEVIO.Commons.Jenkins.Data.BuildEventData buildEvent = teamLog.DecodeEventData(teamLog.EventData);
                                correctCount = TestResultIncrementer(passRateTarget, buildEvent, correctCount);
                                succeedCount = BuildResultIncrementor(buildEvent, succeedCount);
                                // A failed build also resets the test-pass streak, so test points
                                // need an unbroken run of builds that did not fail.
                                if (succeedCount == 0)
                                    correctCount = 0;

                                if (succeedCount >= buildSuccessCountThreshold)
                                    succeedDates.Add(teamLog.Timestamp);
                                if (correctCount >= buildSuccessCountThreshold)
                                    correctDates.Add(teamLog.Timestamp);
                            }
                            returnVal[teamid] += pointsPerBuildSequence * countSequencesOfPassingBuilds(succeedDates, selectedContest.BeginDate, selectedContest.EndDate);
                            returnVal[teamid] += pointsPerTestSequence * countSequencesOfPassingBuilds(correctDates, selectedContest.BeginDate, selectedContest.EndDate);
                        }
                    }
                }
                return returnVal;
            }

            /// <summary>
            /// Counts entries strictly after the start date and no later than the end date. Null
            /// entries, or a missing start or end date, count nothing.
            /// </summary>
            private int countSequencesOfPassingBuilds(List<DateTime?> list, DateTime? startDate, DateTime? endDate)
            {
                return list.Where(entry => entry.HasValue && startDate.HasValue && startDate.Value.CompareTo(entry.Value) < 0 && endDate.HasValue && endDate.Value.CompareTo(entry.Value) >= 0).Count();                        
            }

            /// <summary>
            /// Any status other than FAILURE extends the streak; FAILURE resets it to 0.
            /// </summary>
            private static int BuildResultIncrementor(DRAVEVIO.Commons.Jenkins.Data.BuildEventData buildresults, int acc)
            {
                if (buildresults.status != DRAVEVIO.Commons.Jenkins.Data.BuildStatus.FAILURE)
                    acc++;
                else
                    acc = 0;
                return acc;
            }


            /// <summary>
            /// The streak grows when at least one test passed and the pass rate reaches the target:
            /// 9 passed and 1 failed gives 0.9, which meets a target of 0.9. A build with no test
            /// data resets the streak.
            /// </summary>
            private int TestResultIncrementer(double passRateTarget, DRAVEVIO.Commons.Jenkins.Data.BuildEventData buildresults, int acc)
            {
                if ((buildresults.tests != null) && (buildresults.tests.Passed > 0) && (((double)buildresults.tests.Passed) / (double)(buildresults.tests.Passed + buildresults.tests.Failed) >= passRateTarget))
                    acc++;
                else
                    acc = 0;
                return acc;
            }

            /// <summary>
            /// Builds team to artifact to entries, in file order. Lines missing a team or artifact
            /// id, or whose team id does not resolve to a value, are skipped.
            /// </summary>
            public Dictionary<int?, Dictionary<String, List<TeamLog>>> InitializeFromLogFile(String filepath)
            {
                Dictionary<int?, Dictionary<String, List<TeamLog>>> CollectedLogs = new Dictionary<int?, Dictionary<string, List<TeamLog>>>();

                try
                {
                    // FileShare.ReadWrite lets the log be read while the team logger still has it
                    // open for writing. A missing file, or a read error, leaves the dictionary
                    // empty or partial.
                    using (StreamReader sr = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string logline;
                        while ((logline = sr.ReadLine()) != null)
                        {
                            TeamFileLogEntry inlog = new TeamFileLogEntry(logline);
                            if (!string.IsNullOrEmpty(inlog.TeamId)&&!string.IsNullOrEmpty(inlog.ArtifactId))
                            {
                                TeamLog entryTeamData = new TeamLog(inlog);
                                if (entryTeamData.TeamId.HasValue)
                                {
                                    if (!CollectedLogs.ContainsKey(entryTeamData.TeamId))
                                        CollectedLogs.Add(entryTeamData.TeamId, new Dictionary<string, List<TeamLog>>());
                                    if (!CollectedLogs[entryTeamData.TeamId].ContainsKey(entryTeamData.ArtifactId))
                                        CollectedLogs[entryTeamData.TeamId].Add(entryTeamData.ArtifactId, new List<TeamLog>());
                                    CollectedLogs[entryTeamData.TeamId][entryTeamData.ArtifactId].Add(entryTeamData);

                                }
                            }
                        }
                    }
                    return CollectedLogs;
                }
                catch (IOException expt)
                {
                    return CollectedLogs;
                }
            }
        }
        
        /// <summary>
        /// Breaks the sequenced analysis down by classification, using the base class's sequence
        /// hashes for all events and for one category at a time.
        /// </summary>
        public class LogDataSequecncedAnalysisByCategory : LogDataSequencedAnalysis
        {
            /// <summary>
            /// The categories are the distinct classifications other than "NA". The query is
            /// evaluated when it is counted and enumerated, so it sees LogDataAsList as it stands
            /// at that moment.
            /// </summary>
            public IEnumerable<SequencesByCateogryRec> GenerateSessionByCategoryData(LogDataAnalysisTools.LogDataStore.LogDataCollection LDC, int maxSequences, int categoryLevel)
            {
                IEnumerable<String> CategoriesWithClassifications =
                    from data in LDC.LogDataAsList
                    where data.Classification != "NA"
                    group data by data.Classification into grpedbycategory
                    select grpedbycategory.First().Classification;

                List<SequencesByCateogryRec> resultsList = new List<SequencesByCateogryRec>();

                if (LDC != null && CategoriesWithClassifications != null)
                {
                    //Get hashtable of counts of all events by sequence encountered
                    int AggregateSequenceStart = (LDC.SessionSequenceCount >= maxSequences) ? (LDC.SessionSequenceCount - maxSequences) : -1;
                    int categoryCount = CategoriesWithClassifications.Count();
                    Dictionary<int, LogDataSequencedAnalysis.LogDataSequencedRecord> totalEventsHash = this.GetHashBySequenceNum(this.GetAllSequencedEvents(AggregateSequenceStart, LDC));
                    foreach (String catName in CategoriesWithClassifications)
                    {
                        Dictionary<int, LogDataSequencedAnalysis.LogDataSequencedRecord> CurrentCategoryHash = this.GetHashBySequenceNum(this.GetSequencesWithCategory(catName, AggregateSequenceStart, LDC));
                        // A row is produced only for session numbers found in the all-events hash.
                        // A category absent from that session gets a row of zeros, so every
                        // category has one row per present session.
                        for (int x = AggregateSequenceStart; x <= LDC.SessionSequenceCount; x++)
                        {
                            try
                            {
                                if (totalEventsHash.ContainsKey(x))
                                {
                                    if (CurrentCategoryHash.ContainsKey(x))
                                    { resultsList.Add(new SequencesByCateogryRec
                                    {
                                        sequenceNum = x,
                                        uuid = totalEventsHash[x].uuid,
                                        Category = catName,
                                        LastDate = totalEventsHash[x].LastDate,
                                        sequenceCount = CurrentCategoryHash[x].sequenceCount,
                                        sequenceValue = CurrentCategoryHash[x].sequenceValue
                                    }); }
                                    else
                                    { resultsList.Add(new SequencesByCateogryRec
                                    {
                                        sequenceNum = x,
                                        uuid = totalEventsHash[x].uuid,
                                        Category = catName,
                                        LastDate = totalEventsHash[x].LastDate,
                                        sequenceCount = 0,
                                        sequenceValue = 0
                                    }); }
                                }
                            }
                            catch (OutOfMemoryException exception)
                            {
                                Debug.WriteLine(string.Format("Out of memory generating for GenerateSessionByCategoryData:{0}", x));
                            }
                        }
                    }
                }
                return resultsList;
            }



            /// <summary>
            /// Adds the category to the sequenced record. ToString writes sequence number, uuid,
            /// category, short date in the current culture, count, divisor and value in "G" format
            /// as CSV.
            /// </summary>
            public class SequencesByCateogryRec : LogDataSequencedRecord
            {
                public String Category { get; set; }

                public override string ToString()
                {
                    return String.Join(",", new String[] { this.sequenceNum.ToString(), this.uuid, this.Category, this.LastDate.ToShortDateString(), this.sequenceCount.ToString(), this.sequenceCountDivisor.ToString(), this.sequenceValue.ToString("G") });
                }
            }

        }
    }
}
