/*
 * Keeps one shared, lazily created connector that maps an event name and level to a classification
 * and a points value. Records come from the database when the XML cache beside the assembly is
 * stale, and otherwise from that cache. A successful database load rewrites the cache. Either
 * source passes through InitializeFromTable, which stores a list and fills two dictionaries keyed
 * by level and event name. Until Initialize succeeds, GetClassification returns null and GetPoints
 * returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using LogFileControl;

namespace blazeDBInterface
{
    public class EventClassificationTableConnector : PersistedDatabaseTable
    {
        private const string configurationFileName = "blazeClassificationInfo.xml";
        /// <summary>
        /// Both dictionaries are filled together by InitializeHash and use the key built by
        /// makeHashKey, so a key present in one is present in the other.
        /// </summary>
        private Dictionary<string, string> EventClassificationHash;
        private Dictionary<string, int> EventPointsHash;
        /// <summary>
        /// Singleton returned by Instance; it is created on first access and reused afterwards.
        /// </summary>
        private static EventClassificationTableConnector _instance;         

        protected IEnumerable<EventClassification> EventClassificationTable { get; set; }

        public static EventClassificationTableConnector Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EventClassificationTableConnector();
                }
                return _instance;
            }
        }

        protected EventClassificationTableConnector()
        {
            // The path points into the Configuration folder next to the assembly, as built by
            // AssembleFilePath.
            configurationFilePath = AssembleFilePath(configurationFileName);
        }

        public bool Initialize()
        {
            bool retVal = false;
            // Once a table is loaded, further calls return true without reading the file again.
            if (EventClassificationTable != null)
            {
                retVal = true;
            }
            else
            {
                try
                {
                    if (configurationFilePath != null && File.Exists(configurationFilePath))
                    {
                        // A malformed file makes LoadECFromXMLFile return null, which
                        // InitializeFromTable turns into false.
                        retVal = InitializeFromTable(LoadECFromXMLFile(configurationFilePath));
                    }
                    else
                    {
                        PersistedDatabaseTableErrorLog4Net.Error("ClassificationConfigFile does not exist at " + configurationFilePath);
                    }
                }
                catch (IOException err)
                {
                    PersistedDatabaseTableErrorLog4Net.Error("Exception reading configuration file " + err);
                    
                }
            }
            return retVal;
        }

        public bool Initialize(string connectionString)
        {
            bool retVal = false;

            if (EventClassificationTable != null)
            {
                retVal = true;
            }
            else
            {
                    // A fresh cache file means the database is not queried. Only when the file is
                    // stale or missing and a connection string is given does the database load
                    // run; otherwise the file fallback below is taken.
                    if (ConfigurationFileIsStale() && connectionString != null)
                    {
                        try
                        {
                            using (blazeDBConnectionContext context = new blazeDBConnectionContext(connectionString))
                            {
                                // InitializeFromTable copies the rows with ToList while the
                                // context is still open, so the stored table outlives the disposed
                                // context.
                                retVal = InitializeFromTable(context.blazeDBConnection.EventClassifications);
                            }
                        }
                        catch (System.Data.SqlClient.SqlException)
                        {
                            PersistedDatabaseTableErrorLog4Net.Error("Database not accessible");
                        }
                        catch (ArgumentNullException)
                        {
                            PersistedDatabaseTableErrorLog4Net.Error("Database returned empty result");
                        }
                        catch (InvalidOperationException)
                        {
                            PersistedDatabaseTableErrorLog4Net.Error("Database returned empty result");
                        }
                    }
                // A database load refreshes the cache file; any failure, including a skipped
                // query, falls back to the cached file through Initialize().
                if (retVal)
                {
                    SaveToXMLFile(configurationFilePath);
                }
                else
                {
                    retVal = Initialize();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Method to get the entire classification table for inspection or operations needing all classifications
        /// </summary>
        public IEnumerable<EventClassification> GetClassificationTable()
        {
            return EventClassificationTable;
        }

        /// <summary>
        /// Get the category for this event, or a default if unknown.
        /// </summary>
        public string GetClassification(string eventNameQ, int level)
        {
            // Returns null when no table has been loaded.
            string retval = null;
            string keytoFind = makeHashKey(eventNameQ, level);
            if (EventClassificationHash != null)
            {
                if (!EventClassificationHash.TryGetValue(keytoFind, out retval))
                {
                    // Unknown events fall back by a case-sensitive prefix test. With no matching
                    // row, ("ViewReport", 1) gives Navigation.Unstructured, ("ViewReport", 2)
                    // gives Navigation, and ("OpenReport", 1) gives NA.
                    if (eventNameQ.StartsWith("View", StringComparison.Ordinal))
                    {
                        if (level == 1)
                            retval = "Navigation.Unstructured";
                        else
                            retval = "Navigation";
                    }
                    else
                        retval = "NA";
                }
            }
            return retval;
        }

        /// <summary>
        /// Get the number of points for this event.
        /// </summary>
        public int GetPoints(string eventNameQ, int level)
        {
            // Stays 0 when no table is loaded or the key is missing, since TryGetValue sets the
            // out value to its default on a miss.
            int retval = 0;
            if (EventClassificationHash != null)
            {
                string keytoFind = makeHashKey(eventNameQ, level);
                EventPointsHash.TryGetValue(keytoFind, out retval);
            }
            return retval;
        }

        /// <summary>
        /// Load Event Classifications from an XML file
        /// </summary>
        private IEnumerable<EventClassification> LoadECFromXMLFile(string filePath)
        {
            IEnumerable<EventClassification> retList = null;
            try
            {
                // Every Row element at any depth becomes a record. The Select is deferred, so
                // EventClassification objects are built each time the result is enumerated.
                retList = XDocument.Load(filePath).Descendants("Row").Select(row => new EventClassification(row));
            }
            catch (XmlException xmlEx)
            {
                PersistedDatabaseTableErrorLog4Net.Error("Classification file format error, " + xmlEx);
            }
            return retList;
        }

        /// <summary>
        /// Fill the classification table and the lookup hashes from the given records
        /// </summary>
        protected bool InitializeFromTable(IEnumerable<EventClassification> eventClassificationTable)
        {
            bool retVal = false;
            // A null or empty sequence leaves the current state untouched and reports failure, so
            // an empty database result falls back to the cache.
            if (eventClassificationTable != null && eventClassificationTable.Count() > 0)
            {
                EventClassificationTable = eventClassificationTable.ToList();
                InitializeHash(eventClassificationTable);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Write out the file that this is saving into
        /// </summary>
        protected void SaveToXMLFile(string filePath)
        {
            // Nothing is written when the target folder does not exist. EventClassificationTable
            // must already be loaded; Initialize calls this only after a successful load.
            if (filePath != null && Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                XDocument xDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null));
                // The root is named EventClassification, with one child per record as ToXElement
                // renders it.
                XElement xEventclassifications = new XElement("EventClassification");
                foreach (EventClassification ecRow in EventClassificationTable)
                {
                    xEventclassifications.Add(ecRow.ToXElement());
                }
                xDoc.Add(xEventclassifications);
                try
                {
                    xDoc.Save(filePath);
                }
                catch (IOException err)
                {
                    PersistedDatabaseTableErrorLog4Net.Error("Error Saving XML File for configuration table" + err);
                }
            }
        }

        /// <summary>
        /// private helper method to intialize the hash table for quick searches
        /// </summary>
        private void InitializeHash(IEnumerable<EventClassification> eventClassificationTable)
        {
            EventClassificationHash = new Dictionary<string, string>();
            EventPointsHash = new Dictionary<string, int>();
            foreach (EventClassification record in eventClassificationTable)
            {
                string keyValue = makeHashKey(record.EventName, record.ClassificationLevel);
                // The first record for a key wins in each dictionary, and later duplicates are
                // skipped without an error.
                if (!EventClassificationHash.ContainsKey(keyValue))
                {
                    try
                    {
                        EventClassificationHash.Add(keyValue, record.Classification);
                    }
                    catch (ArgumentException)
                    {
                        PersistedDatabaseTableErrorLog4Net.Error("tried to add invalid or duplicate key to ClassificationHash");
                    }
                }

                if (!EventPointsHash.ContainsKey(keyValue))
                {
                    try
                    {
                        EventPointsHash.Add(keyValue, record.Points);
                    }
                    catch (ArgumentException)
                    {
                        PersistedDatabaseTableErrorLog4Net.Error("tried to add invalid or duplicate key to PointsHash");
                    }
                }
            }
        }

        /// <summary>
        /// Making a key in this form .. level.event
        /// </summary>
        private string makeHashKey(string eventNameQ, int level)
        {
            // Produces the level, a dot, then the name, so level 2 and "Open" give "2.Open". The
            // capacity of 3 is only a starting size; the builder grows as needed.
            StringBuilder keytoFind = new StringBuilder(3);
            keytoFind.Append(level);
            keytoFind.Append(".");
            keytoFind.Append(eventNameQ);
            return keytoFind.ToString();
        }
    }
}
