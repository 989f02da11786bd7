/*
 * Computes per-session metrics from a LogDataCollection and keeps the latest result set for
 * summary statistics. Each Calc or Count method checks that the collection exists and reports
 * ready, groups LogDataAsList on each event's SequenceValue, and builds one LogDataSequencedRecord
 * per session. Ratio methods pair two such groupings with a left join so that sessions with no
 * matching events still appear with a zero count. Each of these methods also stores a materialized
 * copy in SequenceDataElements, and the sum, average, last-N average and moving-average methods
 * read that list, so one of them must run first. The three Get methods return their query without
 * storing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LogDataAnalysisTools.LogDataStore;

namespace LogDataAnalysisTools.AnalysisTools
{
    /// <summary>
    /// An instance holds only the result of the most recent storing call, because each such call
    /// replaces SequenceDataElements with a new list.
    /// </summary>
    public class LogDataSequencedAnalysis
    {
        /// <summary>
        /// Leaves SequenceDataElements null; the summary methods treat null as no data and return 0
        /// or an empty list.
        /// </summary>
        public LogDataSequencedAnalysis()
        {
        }

        /// <summary>
        /// One row per session. The meaning of sequenceCount, sequenceCountDivisor and
        /// sequenceValue depends on the method that built the row, and any field that method does
        /// not set keeps its default: 0, null, or DateTime.MinValue.
        /// </summary>
        public class LogDataSequencedRecord
        {
            /// <summary>
            /// Emits, in this fixed order, sequenceNum, uuid, the short date, count, divisor and
            /// value, joined by commas. A null uuid becomes an empty field because string.Join
            /// treats null elements as empty. The date and the "G" number are formatted with the
            /// current culture.
            /// </summary>
            override public string ToString()
            {
                var allrec = new string[] 
                {sequenceNum.ToString(), 
                    uuid,
                    LastDate.ToShortDateString(),
                    sequenceCount.ToString(),
                sequenceCountDivisor.ToString(),
                 sequenceValue.ToString("G")

                };

                return string.Join(",", allrec);
            }

            /// <summary>
            /// Session key, copied from the events' SequenceValue.
            /// </summary>
            public int sequenceNum
            { get; set; }

            /// <summary>
            /// Events, views, or matching events per session, depending on which method filled the
            /// row.
            /// </summary>
            public int sequenceCount
            { get; set;}

            /// <summary>
            /// The metric itself: a sum, a ratio, a per-thousand share or a total of minutes,
            /// according to the producing method.
            /// </summary>
            public double sequenceValue
            { get; set; }

            /// <summary>
            /// Date of the last event or last group of the session in source order. No method sorts
            /// by date first, so this is not necessarily the latest date.
            /// </summary>
            public DateTime LastDate
            { get; set; }

            /// <summary>
            /// Denominator of the ratio methods; the other methods leave it 0.
            /// </summary>
            public int sequenceCountDivisor
            { get; set; }

            /// <summary>
            /// Set only by the navigation-ratio and per-thousand methods, from the last event of
            /// the session.
            /// </summary>
            public string uuid
            { get; set; }


        }

        /// <summary>
        /// The Calc and Count methods replace this list rather than append to it. The summary
        /// methods below index it by position, so its order is the order in which the producing
        /// query emitted sessions.
        /// </summary>
        public BindingList<LogDataSequencedRecord> SequenceDataElements
        {
            get;set;
        }

        //
        // sum all of the 'visits' for each session
        // 
        public double SumAllSequenceValues()
        {
            // Stays 0 when no list has been stored; Enumerable.Sum also returns 0 for an empty
            // list.
            double sumAllSequences = 0;
            if (SequenceDataElements != null)
            {
                sumAllSequences = SequenceDataElements.Select(element => element.sequenceValue).Sum();

            }
            return sumAllSequences;
        }

        //
        // averge value per session 
        //
        public double AverageValuePerSequence()
        {
            double averageSequenceValue = 0;
            // The Count check is required because Enumerable.Average throws
            // InvalidOperationException on an empty sequence, unlike Sum above.
            if (SequenceDataElements != null && SequenceDataElements.Count > 0)
            {
                averageSequenceValue = SequenceDataElements.Select(element => element.sequenceValue).Average();
            }

            return averageSequenceValue;
        }

        public double LastNAverageValuePerSequence(int lastNValue)
        {
            double averageSequenceValue = 0;
            if (SequenceDataElements != null)
            {
                // Clamps the window to the list size. With 5 elements, a request for 10 becomes 5,
                // so the whole list is averaged.
                if (lastNValue > SequenceDataElements.Count)
                    lastNValue = SequenceDataElements.Count;

                // Index of the first element in the tail window. With 5 elements and lastNValue 3
                // this is 2, so elements 2, 3 and 4 are summed.
                var startOfWindow = SequenceDataElements.Count - lastNValue;

                double sumOfLastSequenceValues = 0;

                double[] lastSequenceValues = new double[lastNValue];

                for (int i = 0; i < lastNValue; i++)
                {
                    sumOfLastSequenceValues += SequenceDataElements[startOfWindow + i].sequenceValue;
                }

                // Guards the empty case: with lastNValue 0 the division would give NaN, so the
                // result stays 0.
                if (lastNValue > 0)
                    averageSequenceValue = sumOfLastSequenceValues / lastNValue;
            }

            return averageSequenceValue;

        }

        //
        // smooth the sequence data using a moving average....the window size should be passed in.
        //
        public BindingList<LogDataSequencedRecord> SmoothValuePerSequence(int movingAvgWindowSize,int numSequencesToView)
        {

            // Returned empty when the guard below fails: no stored list, an empty list, or a
            // window size of 0 or less.
            BindingList <LogDataSequencedRecord> windowedMovingAverage = new BindingList<LogDataSequencedRecord>();

            

            if (SequenceDataElements != null && movingAvgWindowSize > 0 && SequenceDataElements.Count > 0)
            {
               
                var numElements = SequenceDataElements.Count;

               // First index the caller wants to see. With 10 elements and numSequencesToView 4
               // this is 6. When numSequencesToView is at least the element count it is 0, and
               // numSequencesToView 0 gives 10, so no rows are output.
               var minView = (numElements > numSequencesToView) ? numElements - numSequencesToView : 0;

               var movingAverage = 0.0;

               // A window smaller than the data gives one row per visible index. Otherwise the
               // else branch yields a single row that averages everything.
               if (movingAvgWindowSize < numElements)
               {

                   // Primes the running sum with elements 0 through window minus one, so later
                   // steps can add one element and drop one in constant time.
                   for (var idx = 0; idx < movingAvgWindowSize; ++idx)
                    {
                        movingAverage += SequenceDataElements[idx].sequenceValue;
                    }
  
                    // When the visible range starts past the primed window, the sum slides forward
                    // without output. With window 3 and minView 6, the steps at indices 3, 4 and 5
                    // leave the sum covering elements 3 to 5. Otherwise output starts at index
                    // window, the earliest index at which the subtraction below stays in range.
                    if (minView > movingAvgWindowSize)
                    {
                        for (var idx = movingAvgWindowSize; idx < minView; ++idx)
                        {
                            movingAverage += SequenceDataElements[idx].sequenceValue;
                            movingAverage -= SequenceDataElements[idx - movingAvgWindowSize].sequenceValue;
                        }
                    }
                    else
                        minView = movingAvgWindowSize;
                
               
                    // Each step adds element idx and drops element idx minus window, so the sum
                    // covers the window elements ending at idx. With 10 elements, window 3 and
                    // minView 6, it outputs four rows, for windows 4–6 through 7–9. With
                    // numSequencesToView 8, minView becomes 3 and seven rows are output, starting
                    // with window 1–3.
                    for (var idx = minView; idx < numElements; ++idx)
                    {
                        movingAverage += SequenceDataElements[idx].sequenceValue;
                        movingAverage -= SequenceDataElements[idx - movingAvgWindowSize].sequenceValue;

                        // Copies key, count and date from the element at the window's end and
                        // divides the sum by the window size. uuid and sequenceCountDivisor are
                        // not copied, so they stay null and 0.
                        windowedMovingAverage.Add(  new LogDataSequencedRecord { sequenceNum = SequenceDataElements[idx].sequenceNum,
                                                                sequenceCount = SequenceDataElements[idx].sequenceCount,
                                                                sequenceValue = movingAverage / movingAvgWindowSize, 
                                                                LastDate = SequenceDataElements[idx].LastDate

                                                                });

                    }
                }
                else 
                {
                    // When the window is at least the data size (for example window 5 with 5
                    // elements), all values are summed and divided by the element count rather
                    // than by the window.
                    for (var idx = 0; idx <numElements; ++idx)
                    {
                        movingAverage += SequenceDataElements[idx].sequenceValue;
                    }

                    // The single row takes its key, count and date from the last element.
                    windowedMovingAverage.Add(new LogDataSequencedRecord
                    {
                        sequenceNum = SequenceDataElements[numElements - 1].sequenceNum,
                        sequenceCount = SequenceDataElements[numElements - 1].sequenceCount,
                        sequenceValue = movingAverage / numElements,
                        LastDate = SequenceDataElements[numElements - 1].LastDate
                    });

                }
            }
            return windowedMovingAverage;
        }


        //
        // calculate the % total setup for a particular revisit. Count views in each file per session into a 
        // list. Go through each session and count the total # of revisits, then convert first to percentage of Y revisits.
        // assumes a file is ArtifactRef represented as a CC number followed by #.ext
        //
        public IEnumerable<LogDataSequencedRecord> CalcRevisitedClassPercentage(LogDataCollection SessionLogData)
        {

            // Returns null when there is no collection or it is not ready; otherwise builds and
            // stores the ratio of revisited artifacts to distinct artifacts per session.
            if (SessionLogData != null && SessionLogData.IsLogDataReady)
            {

                // count every time we've visited a particular file in a session
                var fileVisits =    from eventItem in SessionLogData.LogDataAsList
                                    where ((eventItem.ArtifactReference != null) && (eventItem.ArtifactReference != "(null)") && (eventItem.ArtifactReference.Contains('.')))
                                    group eventItem by new { eventItem.SequenceValue, eventItem.ArtifactReference } into artifactGrouped
                                    select new
                                    {
                                        // One row per session and artifact pair. Only references
                                        // that are non-null, not the literal "(null)", and contain
                                        // a dot are counted. Views is the number of events for
                                        // that artifact, and visitCount is computed but not read
                                        // later.
                                        sessionNum = artifactGrouped.Key.SequenceValue,
                                        artifactref = artifactGrouped.Key.ArtifactReference,
                                        LastDate = artifactGrouped.Last().EventDate,
                                        visitCount = artifactGrouped.Sum(a => a.ArtifactNewVisitIndicator),
                                        Views = artifactGrouped.Count()
                                    };

                // Per session, the divisor is the number of distinct artifacts and the value is
                // the total number of views. The divisor is at least 1, because a session appears
                // here only when it has at least one artifact.
                var resultsAll =    from visitCounts in fileVisits
                                    group visitCounts by visitCounts.sessionNum into groupedVisits
                                    select new LogDataSequencedRecord
                                    {
                                        sequenceNum = groupedVisits.Key,
                                        sequenceCountDivisor = groupedVisits.Count(),
                                        sequenceValue = groupedVisits.Sum(p => p.Views),
                                        LastDate = groupedVisits.Last().LastDate
                                    };



                // Keeps artifacts viewed more than once. For each session, sequenceCount is the
                // number of such artifacts.
                var revisits =      from visitCounts in fileVisits
                                    where visitCounts.Views > 1
                                    group visitCounts by visitCounts.sessionNum into groupedVisits
                                    select new LogDataSequencedRecord
                                    {
                                        sequenceNum = groupedVisits.Key,
                                        sequenceCount = groupedVisits.Count(),
                                        sequenceValue = groupedVisits.Sum(p => p.Views),
                                        LastDate = groupedVisits.Last().LastDate
                                    };

                // Left join from all sessions to revisit rows. Sessions with no revisits get a
                // default row with count 0, so they yield 0 instead of disappearing. Example: A.cs
                // seen 3 times, B.cs once and C.cs twice gives 2 revisited out of 3, about 0.667.
                // LastDate comes from the revisit row when one exists.
                var resultsRevisits = resultsAll.GroupJoin(revisits,
                                                            allVisits => allVisits.sequenceNum,
                                                            reVisits => reVisits.sequenceNum,
                                                            (allVisits, innerJoined) => new { allVisits, innerJoined })
                                            .SelectMany(a => a.innerJoined.DefaultIfEmpty(new LogDataSequencedRecord()
                                            {
                                                sequenceNum = a.allVisits.sequenceNum,
                                                LastDate = a.allVisits.LastDate,
                                                sequenceValue = 0,
                                                sequenceCount = 0,
                                                sequenceCountDivisor = a.allVisits.sequenceCountDivisor
                                            }),
                                                (a, leftJoin) => new LogDataSequencedRecord()
                                                {
                                                    LastDate = leftJoin.LastDate,
                                                    sequenceNum = leftJoin.sequenceNum,
                                                    sequenceCount = leftJoin.sequenceCount,
                                                    sequenceCountDivisor = a.allVisits.sequenceCountDivisor,
                                                    sequenceValue = (double)leftJoin.sequenceCount / (double)a.allVisits.sequenceCountDivisor
                                                } );



                // ToList runs the whole query here. The returned query is deferred, so enumerating
                // it again reruns the grouping and produces new record objects that are distinct
                // from the stored ones.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(resultsRevisits.ToList());
                return resultsRevisits;
            }

            return null;
        }

        //
        // calculate the # revisits per session. Count views in each file per session into a 
        // list. Go through each session and count the total # of revisits
        // 
        //
        public IEnumerable<LogDataSequencedRecord> CalcRevisitsPerClassForEachSession(LogDataCollection SessionLogData)
        {
            // Same guard and null return as the method above; this computes average views per
            // artifact for each session.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {

                // count up everytime a user visits a file
                var fileVisits = from eventItem in SessionLogData.LogDataAsList
                                 where ((eventItem.ArtifactReference != null) && (eventItem.ArtifactReference != "(null)") && (eventItem.ArtifactReference.Contains('.')))
                                 group eventItem by new { eventItem.SequenceValue, eventItem.ArtifactReference } into artifactGrouped
                                 select new
                                 {
                                     // Same per-artifact grouping and reference filter as the
                                     // revisit percentage, so both metrics count the same events.
                                     sessionNum = artifactGrouped.Key.SequenceValue,
                                     artifactref = artifactGrouped.Key.ArtifactReference,
                                     LastDate = artifactGrouped.Last().EventDate,
                                     visitCount = artifactGrouped.Sum(a=>a.ArtifactNewVisitIndicator),
                                     Views = artifactGrouped.Count()
                                 };

                // Count is total views, the divisor is distinct artifacts, and the value is their
                // quotient. Example: views of 3, 1 and 2 over three artifacts give count 6,
                // divisor 3 and value 2.0. The divisor cannot be 0 because every group has at
                // least one artifact.
                var results = from visitCounts in fileVisits
                              group visitCounts by visitCounts.sessionNum into visitsGroupedBySequence
                              select new LogDataSequencedRecord
                              {
                                  sequenceNum = visitsGroupedBySequence.Key,
                                  sequenceCount =visitsGroupedBySequence.Sum(p => p.Views),
                                  sequenceCountDivisor = visitsGroupedBySequence.Count(),
                                  sequenceValue = (double)visitsGroupedBySequence.Sum(p => p.Views) / (double)visitsGroupedBySequence.Count(),
                                  LastDate = visitsGroupedBySequence.Last().LastDate
                              };


                // Materializes and stores the rows; enumerating the returned query again
                // recomputes them.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList());
                return results;

            }
            return null;
        }

        //
        // navigation ratio for each session
        //
        public IEnumerable<LogDataSequencedRecord> CalcNavRatioForEachSession(LogDataCollection SessionLogData)
        {

            // Builds, per session, the share of structured navigation among structured plus
            // unstructured-navigation and View events.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {

                // Counts Navigation.Structured events per session, with uuid and date taken from
                // the last such event.
                var structuredNavEvents = from eventItem in SessionLogData.LogDataAsList
                                          where (eventItem.Classification =="Navigation.Structured")
                                          group eventItem by eventItem.SequenceValue into sequencedEvents
                                          select new LogDataSequencedRecord
                                          {
                                              sequenceNum = sequencedEvents.Key, 
                                              sequenceCount =sequencedEvents.Count(),
                                              LastDate = sequencedEvents.Last().EventDate,
                                              uuid = sequencedEvents.Last().uuid

                                          };

                // Counts Navigation.Unstructured and View events per session. This side drives the
                // join below, so a session that has only structured navigation does not appear in
                // the result.
                var navEvents = from eventItem in SessionLogData.LogDataAsList
                                          where (eventItem.Classification == "Navigation.Unstructured" || eventItem.Classification =="View")
                                          group eventItem by eventItem.SequenceValue into sequencedEvents
                                          select new LogDataSequencedRecord
                                          {
                                              sequenceNum = sequencedEvents.Key,
                                              sequenceCount = sequencedEvents.Count(), 
                                              LastDate = sequencedEvents.Last().EventDate,
                                              uuid = sequencedEvents.Last().uuid,
                                              sequenceValue = 0
                                          };



                // Left join keyed on the session. A session without structured events gets a
                // default row copying the unstructured side's key, uuid and date with count 0, so
                // its ratio is 0. Example: 4 structured and 6 other events give divisor 10 and
                // value 0.4. The divisor is never 0 because the driving groups each hold at least
                // one event.
                var results = navEvents.GroupJoin(structuredNavEvents,
                                                            unstrnavq => unstrnavq.sequenceNum,
                                                            snq => snq.sequenceNum,
                                                            (unstrnavq, nav) => new { unstrnavq, nav })
                                            .SelectMany(a => a.nav.DefaultIfEmpty(new LogDataSequencedRecord()
                                            {
                                                sequenceNum = a.unstrnavq.sequenceNum,
                                                uuid = a.unstrnavq.uuid,
                                                LastDate = a.unstrnavq.LastDate,
                                                sequenceValue = 0,
                                                sequenceCount = 0
                                            }),
                                                (a, seqnav) => new LogDataSequencedRecord
                                                {
                                                    sequenceNum = seqnav.sequenceNum,
                                                    sequenceCountDivisor = seqnav.sequenceCount +a.unstrnavq.sequenceCount,
                                                    sequenceCount = seqnav.sequenceCount,
                                                    LastDate = seqnav.LastDate,
                                                    uuid = seqnav.uuid,
                                                    sequenceValue = (double)seqnav.sequenceCount / (double)(seqnav.sequenceCount + a.unstrnavq.sequenceCount)
                                                });



                // Stores the materialized rows; the returned query remains deferred.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList());
                return results;
            }

            return null;
        }



        //
        // jump to page ratio for each session
        //
        public IEnumerable<LogDataSequencedRecord> CountPctOfAllEventsForCategoryList(LogDataCollection SessionLogData,List<String> ClassificationsToFilter)
        {

            // For each session, gives the events whose Classification is in the list, per thousand
            // of all events. ClassificationsToFilter must be non-null, because Contains runs on it
            // for every event when the query is enumerated.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {

                // Counts matching events per session. Duplicate entries in the list do not double
                // count, because Contains only tests membership.
                var filteredEvents= from eventItem in SessionLogData.LogDataAsList
                          where (ClassificationsToFilter.Contains(eventItem.Classification))
                                    group eventItem by eventItem.SequenceValue into sequencedEvents
                                    select new LogDataSequencedRecord
                                    {
                                        sequenceNum = sequencedEvents.Key,
                                        sequenceCount = sequencedEvents.Count(),
                                        LastDate = sequencedEvents.Last().EventDate,
                                        uuid = sequencedEvents.Last().uuid

                                    };

                // Counts every event per session. This is the driving side, so every session in
                // the data gets a row.
                var allEvents = from eventItem in SessionLogData.LogDataAsList
                                group eventItem by eventItem.SequenceValue into sequencedEvents
                                select new LogDataSequencedRecord
                                {
                                    sequenceNum = sequencedEvents.Key,
                                    sequenceCount = sequencedEvents.Count(),
                                    LastDate = sequencedEvents.Last().EventDate,
                                    uuid = sequencedEvents.Last().uuid,
                                    sequenceValue = 0
                                };



                // Left join so that sessions with no matching event get count 0. The value is
                // matching divided by all, times 1000: 15 of 300 events gives 50. Key, uuid and
                // date come from the all-events side, so they describe the last event of the
                // session.
                var results = allEvents.GroupJoin(filteredEvents,
                                                            alleventscnt => alleventscnt.sequenceNum,
                                                            snq => snq.sequenceNum,
                                                            (alleventscnt, nav) => new { alleventscnt, nav })
                                            .SelectMany(a => a.nav.DefaultIfEmpty(new LogDataSequencedRecord()
                                            {
                                                sequenceNum = a.alleventscnt.sequenceNum,
                                                uuid = a.alleventscnt.uuid,
                                                LastDate = a.alleventscnt.LastDate,
                                                sequenceValue = 0,
                                                sequenceCount = 0
                                            }),
                                                (a, seqnav) => new LogDataSequencedRecord
                                                {
                                                    sequenceNum = a.alleventscnt.sequenceNum,
                                                    sequenceCountDivisor =a.alleventscnt.sequenceCount, 
                                                    sequenceCount = seqnav.sequenceCount,
                                                    LastDate = a.alleventscnt.LastDate,
                                                    uuid = a.alleventscnt.uuid,
                                                    sequenceValue = (double)seqnav.sequenceCount / (double)a.alleventscnt.sequenceCount  * 1000
                                                });



                // Stores the materialized rows before returning the deferred query.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList());

                return results;
            }

            return null;
        }


        //
        // jump to page ratio for each event name
        //
        public IEnumerable<LogDataSequencedRecord> CountPctOfAllEventsForEventNameList(LogDataCollection SessionLogData, List<String> EventNamesToFilter)
        {

            // Same per-thousand share as the classification version, but events are matched on
            // EventName against EventNamesToFilter, which must be non-null.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {

                // Counts events per session whose EventName appears in the list.
                var filteredEvents = from eventItem in SessionLogData.LogDataAsList
                                     where (EventNamesToFilter.Contains(eventItem.EventName))
                                     group eventItem by eventItem.SequenceValue into sequencedEvents
                                     select new LogDataSequencedRecord
                                     {
                                         sequenceNum = sequencedEvents.Key,
                                         sequenceCount = sequencedEvents.Count(),
                                         LastDate = sequencedEvents.Last().EventDate,
                                         uuid = sequencedEvents.Last().uuid

                                     };

                // Counts all events per session; this side drives the join so every session
                // appears.
                var allEvents = from eventItem in SessionLogData.LogDataAsList
                                group eventItem by eventItem.SequenceValue into sequencedEvents
                                select new LogDataSequencedRecord
                                {
                                    sequenceNum = sequencedEvents.Key,
                                    sequenceCount = sequencedEvents.Count(),
                                    LastDate = sequencedEvents.Last().EventDate,
                                    uuid = sequencedEvents.Last().uuid,
                                    sequenceValue = 0
                                };



                // Same per-thousand computation as above. Key, uuid and date are taken from the
                // matched row, so when a session has matches, LastDate and uuid describe its last
                // matching event rather than its last event overall. Without matches, the default
                // row copies the all-events values.
                var results = allEvents.GroupJoin(filteredEvents,
                                                            alleventscnt => alleventscnt.sequenceNum,
                                                            snq => snq.sequenceNum,
                                                            (alleventscnt, nav) => new { alleventscnt, nav })
                                            .SelectMany(a => a.nav.DefaultIfEmpty(new LogDataSequencedRecord()
                                            {
                                                sequenceNum = a.alleventscnt.sequenceNum,
                                                uuid = a.alleventscnt.uuid,
                                                LastDate = a.alleventscnt.LastDate,
                                                sequenceValue = 0,
                                                sequenceCount = 0
                                            }),
                                                (a, seqnav) => new LogDataSequencedRecord
                                                {
                                                    sequenceNum = seqnav.sequenceNum,
                                                    sequenceCountDivisor = a.alleventscnt.sequenceCount,
                                                    sequenceCount = seqnav.sequenceCount,
                                                    LastDate = seqnav.LastDate,
                                                    uuid = seqnav.uuid,
                                                    sequenceValue = (double)seqnav.sequenceCount / (double)a.alleventscnt.sequenceCount  *1000
                                                });



                // Stores the materialized rows before returning the deferred query.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList());

                return results;
            }

            return null;
        }




        //
        // calculate the # points per session
        // 
        public IEnumerable<LogDataSequencedRecord> CalcPointsPerSession(LogDataCollection SessionLogData)
        {

            // Builds per-session totals of event Points, with sequenceCount as the number of
            // events.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady ==true))
            {


                // Points.Value is read for every event, so each event must carry a Points value. A
                // missing one throws InvalidOperationException when the query is first enumerated,
                // which is the ToList below.
                var results = from eventItem in SessionLogData.LogDataAsList
                              group eventItem by eventItem.SequenceValue into sequencedEvents
                              select new LogDataSequencedRecord
                              {
                                  sequenceNum = sequencedEvents.Key,
                                  LastDate = sequencedEvents.Last().EventDate,
                                  sequenceCount = sequencedEvents.Count(),
                                  sequenceValue = sequencedEvents.Sum(eventItem => eventItem.Points.Value),
                              };


                // Stores the materialized totals; the returned query recomputes them on each
                // enumeration.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList<LogDataSequencedRecord>());
                return results;
            }
            return null;
        }

        //
        // calculate the # edits per session
        // 
        public IEnumerable<LogDataSequencedRecord> CalcEditsPerSession(LogDataCollection SessionLogData)
        {

            // Builds per-session counts of events classified exactly as "Edit", with sequenceCount
            // holding all events in the session.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {


                // Every session appears, and a session without edits gets value 0.
                var results = from eventItem in SessionLogData.LogDataAsList
                              group eventItem by eventItem.SequenceValue into sequencedEvents
                              select new LogDataSequencedRecord
                              {
                                  sequenceNum = sequencedEvents.Key,
                                  sequenceCount = sequencedEvents.Count(),
                                  LastDate = sequencedEvents.Last().EventDate,
                                  sequenceValue = sequencedEvents.Where(navevents => (navevents.Classification == "Edit")).Count(),
                              };


                // Stores the materialized counts. CalcEditRatio relies on this method too, so
                // changing it changes both results.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList<LogDataSequencedRecord>());
                return results;
            }
            return null;
        }

        /// <summary>
        /// Builds the per-session ratio of edits to navigation and tool events.
        /// </summary>
        public IEnumerable<LogDataSequencedRecord> CalcEditRatio(LogDataCollection SessionLogData)
        {

            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {


                // Counts Navigation.Structured, Navigation.Unstructured and Tools.Sando events per
                // session; both count and value hold that number.
                var navNum = (from eventItem in SessionLogData.LogDataAsList
                              where ((eventItem.Classification == "Navigation.Structured") || (eventItem.Classification == "Navigation.Unstructured") || (eventItem.Classification == "Tools.Sando"))
                              group eventItem by eventItem.SequenceValue into sequencedEvents
                              select new LogDataSequencedRecord
                              {
                                  sequenceNum = sequencedEvents.Key,
                                  LastDate = sequencedEvents.Last().EventDate,
                                  sequenceCount = sequencedEvents.Count(),
                                  sequenceValue = sequencedEvents.Count(),
                              });

                // CalcEditsPerSession runs as soon as this query is built, and it overwrites
                // SequenceDataElements with edit counts. The assignment below must therefore come
                // after it, or the stored list would hold edit counts instead of ratios.
                var results = from editcnt in CalcEditsPerSession(SessionLogData)
                              join navcnt in navNum on editcnt.sequenceNum equals navcnt.sequenceNum into nav
                              from seqnav in nav.DefaultIfEmpty(new LogDataSequencedRecord
                              {
                                  sequenceNum = editcnt.sequenceNum,
                                  LastDate = editcnt.LastDate,
                                  sequenceValue = 0,
                                  sequenceCount = 0
                              })
                              select new LogDataSequencedRecord
                              {
                                  // Value is edits divided by navigation events, or 0 when a
                                  // session has none, which avoids division by zero. Example: 5
                                  // edits against 20 navigation events gives 0.25. sequenceCount
                                  // is the session's total event count.
                                  sequenceNum = seqnav.sequenceNum,
                                  LastDate = seqnav.LastDate,
                                  sequenceCount = editcnt.sequenceCount,
                                  sequenceValue = ((seqnav.sequenceValue > 0) ? (editcnt.sequenceValue / seqnav.sequenceValue) : 0),
                              };

                // Replaces the edit counts stored during the call above with the ratios.
                SequenceDataElements = new BindingList<LogDataSequencedRecord>(results.ToList<LogDataSequencedRecord>());
                return results;

            }

            return null;
        }

        

        // return sequenced data for specific for type of event name
        public IEnumerable<LogDataSequencedRecord> GetSequencedEventsForCategory(string category, LogDataCollection SessionLogData)
        {
            // Builds, for every session, the count and total minutes of events in one
            // classification. The result is not stored in SequenceDataElements, so the summary
            // methods cannot see it.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {

                // Every event is grouped first, so sessions lacking the category still appear with
                // count 0 and value 0.
                var results = from eventItem in SessionLogData.LogDataAsList
                              group eventItem by eventItem.SequenceValue into sequencedEvents
                              select new LogDataSequencedRecord
                              {
                                  // sequenceValue adds ET.TotalMinutes over only the events of
                                  // that category.
                                  sequenceNum = sequencedEvents.Key,
                                  LastDate = sequencedEvents.Last().EventDate,
                                  sequenceCount = sequencedEvents.Where(allevents => (allevents.Classification == category)).Count(),
                                  sequenceValue = sequencedEvents.Where(allevents => (allevents.Classification == category)).Sum(allevents => allevents.ET.TotalMinutes),
                              };

                // Returns the deferred query; each enumeration regroups the whole event list.
                return results;
            }

            return null;
        }

        public IEnumerable<LogDataSequencedRecord> GetSequencesWithCategory(string category, int sequenceStartNum,LogDataCollection SessionLogData) 
        { 
            // Like the method above, but a session appears only if it has events in the category
            // and its SequenceValue is strictly greater than sequenceStartNum. Nothing is stored.
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {
               

                // Filtering before grouping means absent sessions are omitted rather than given
                // zero rows, and the start number itself is excluded.
                var results = from eventItem in SessionLogData.LogDataAsList
                              where ((eventItem.Classification == category) && (eventItem.SequenceValue > sequenceStartNum))
                              group eventItem by eventItem.SequenceValue into sequencedEvents
                              select new LogDataSequencedRecord 
                              { 
                                  sequenceNum = sequencedEvents.Key, 
                                  LastDate = sequencedEvents.Last().EventDate, 
                                  sequenceCount = sequencedEvents.Count(),
                                  sequenceValue =sequencedEvents.Sum(allevents => allevents.ET.TotalMinutes),
                              };

                // Returns the deferred query without storing it.
                return results;
            }

            return null;
        }



        public IEnumerable<LogDataSequencedRecord> GetAllSequencedEvents(int sequenceStartNum, LogDataCollection SessionLogData)
        {
            if ((SessionLogData != null) && (SessionLogData.IsLogDataReady == true))
            {


                // Keeps all events from sessions strictly after sequenceStartNum and sums the
                // total minutes of each ET per session.
                var results = from eventItem in SessionLogData.LogDataAsList
                              where ((eventItem.SequenceValue > sequenceStartNum))
                              group eventItem by eventItem.SequenceValue into sequencedEvents
                              select new LogDataSequencedRecord
                              {
                                  sequenceNum = sequencedEvents.Key,
                                  LastDate = sequencedEvents.Last().EventDate,
                                  sequenceCount = sequencedEvents.Count(),
                                  sequenceValue = sequencedEvents.Sum(allevents => allevents.ET.TotalMinutes),
                              };

                // Returns the deferred query without storing it in SequenceDataElements.
                return results;
            }

            return null;
        }

        // return hash of sequenced data by sequence value
        public Dictionary<int, LogDataSequencedRecord> GetHashBySequenceNum(IEnumerable<LogDataSequencedRecord> sequenceData)
        {
            // Builds a lookup from session key to record by enumerating sequenceData once, which
            // also runs any deferred query passed in. sequenceData must be non-null.
            Dictionary<int, LogDataSequencedRecord> hashSequenceData;

            try
            {
                hashSequenceData = new Dictionary<int, LogDataSequencedRecord>();
            }
            catch (System.OutOfMemoryException)
            {
                hashSequenceData = null;
            }

            foreach (var element in sequenceData)
            {
                // Dictionary.Add throws ArgumentException if two records share a sequenceNum. The
                // grouped results above have one row per key, so a single one of them adds
                // cleanly.
                hashSequenceData.Add(element.sequenceNum, element);
            }
            return hashSequenceData;
        }
    }
}
