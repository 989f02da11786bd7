/*
 * Scores a log file by matching its logged events against an event classification table and
 * summing points for each classification level. InitializeClassificationTable must run first; it
 * loads the shared EventClassificationTableConnector instance with a connection string.
 * GetStatisticsForLogFile builds one LogFile record per level, and CalculatePoints picks the
 * record for the requested level.
 */
using System.Collections.Generic;
using System.Linq;

namespace BlazeDataInterface
{
    using blazeDBInterface;
    using LogDataAnalysisTools;
    using LogDataAnalysisTools.LogDataStore;
    using LogFileControl;

    public class LogFilePointsCalculator
    {
        private EventClassificationTableConnector eventClassification;

        private bool eventClassificationInitialized;

        public LogFilePointsCalculator()
        {
            eventClassificationInitialized = false;
        }

        public void InitializeClassificationTable(string connectionString)
        {
            eventClassification = EventClassificationTableConnector.Instance;
            eventClassification.Initialize(connectionString);
            // This flag gates GetStatisticsForLogFile, so until this method runs every log yields
            // no records and scores 0.
            eventClassificationInitialized = (eventClassification != null);
        }


        public int CalculatePoints(string filePath, int ClassificationLevel)
        {
            int calculatedPoints = 0;

            var pointsRecords = GetStatisticsForLogFile(filePath);

            if (pointsRecords != null)
            {
                // Records are grouped by level, so at most one matches and SingleOrDefault gives 0
                // when none does. For example, level-2 events worth 5 and 3 give a level-2 record
                // of 8.
                calculatedPoints = pointsRecords
                                        .Where(pointRec => pointRec.PointSchemaVersion == ClassificationLevel)
                                        .Select(pointRec => pointRec.Points).SingleOrDefault();
            }

            return calculatedPoints;
        }

        public List<LogFile> GetStatisticsForLogFile(string filePath)
        {
            // Stays null when the table is not initialized or the log yields no event list, so
            // callers must handle null.
            List<LogFile> pointRecords = null;

            // get ALL of the log data into one log store.
            LogDataCollection logDataCollection = new LogDataAnalysis().GetLogDataCollection();

            logDataCollection.InitializeFromFile(filePath);

            if (eventClassificationInitialized && logDataCollection.LogDataAsList != null)
            {
                // Classifications worth zero or negative points are dropped here, so they never
                // create a level record.
                var tableClassifications = eventClassification.GetClassificationTable().Where(eventClass => eventClass.Points > 0);

                // This is an inner join on event name, so each logged occurrence counts
                // separately: an event logged three times adds its points three times. Each group
                // shares one level, so Min simply returns that level. LastModified and
                // PointsServiceType keep their defaults.
                pointRecords = logDataCollection.LogDataAsList.Join(tableClassifications, // inner sequence
                                                events => events.EventName,          // outer key selector
                                                eventClass => eventClass.EventName,  // inner key selector
                                                (events, eventClass) => new EventClassification
                                                {
                                                    Id = eventClass.Id,
                                                    EventName = events.EventName,
                                                    Classification = eventClass.Classification,
                                                    ClassificationLevel = eventClass.ClassificationLevel,
                                                    Points = eventClass.Points
                                                })
                                                .GroupBy(classifiedEvents => classifiedEvents.ClassificationLevel)
                                                .Select(groupedClassifiedEvents => new LogFile
                                                {
                                                    FullPath = filePath,
                                                    Points = groupedClassifiedEvents.Sum(p => p.Points) ,
                                                    PointSchemaVersion = groupedClassifiedEvents.Min(l => l.ClassificationLevel)
                                                })
                                                .ToList();

            }

            return pointRecords;
        }

    }
    
}
