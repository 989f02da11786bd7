/*
 * Holds one shared set of work item query specifications. They load from the database when the XML
 * cache next to the assembly is stale and otherwise from that cache, and a successful database
 * load rewrites the cache through XmlSerializer. Initialize(connectionString) falls back to
 * Initialize() on any failure, and InitializeFromTable stores the data as a List.
 * GetWorkItemSpecificationsForProject returns the specifications for a named project, or copies of
 * the Generic ones relabelled with that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace blazeDBInterface
{
    public class WorkItemQuerySpecConnector : PersistedDatabaseTable 
    {
        private const string configurationFileName = "WorkItemQuerySpecification.xml";
        /// <summary>
        /// TeamProjectName whose specifications serve as defaults for projects that have none of
        /// their own.
        /// </summary>
        private const string _genericProjectName = "Generic";
        private static WorkItemQuerySpecConnector _instance;

        protected IEnumerable<WorkItemQuerySpecification> WorkItemQuerySpecifications { get; set; }

        public static WorkItemQuerySpecConnector Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WorkItemQuerySpecConnector();
                }
                return _instance;
            }
        }

        protected WorkItemQuerySpecConnector()
        {
            configurationFilePath = AssembleFilePath(configurationFileName);
        }

        public bool Initialize()
        {
            bool retVal = false;
            // An already loaded set is kept; neither the file nor the database is read again.
            if (WorkItemQuerySpecifications != null)
            {
                retVal = true;
            }
            else
            {
                try
                {
                    if (configurationFilePath != null && File.Exists(configurationFilePath))
                    {
                        retVal = InitializeFromTable(LoadFromXMLFile(configurationFilePath));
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

            if (WorkItemQuerySpecifications != null)
            {
                retVal = true;
            }
            else
            {
                // The database is consulted only when the cache file is stale or missing and a
                // connection string was supplied.
                if (ConfigurationFileIsStale() && connectionString != null)
                {
                    try
                    {
                        using (blazeDBConnectionContext context = new blazeDBConnectionContext(connectionString))
                        {
                            // ToList in InitializeFromTable copies the rows before the context is
                            // disposed.
                            retVal = InitializeFromTable(context.blazeDBConnection.WorkItemQuerySpecifications);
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
                // A failed or skipped database load falls back to the cached file; only a database
                // load rewrites the cache.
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

        public bool InitializeFromTable(IEnumerable<WorkItemQuerySpecification> tableContents)
        {
            bool retVal = false;
            if (tableContents != null && tableContents.Any())
            {
                // Stored as a List, which SaveToXMLFile relies on when it casts back with as.
                WorkItemQuerySpecifications = tableContents.ToList();
                retVal = true;
            }
            return retVal;
        }

        public IEnumerable<WorkItemQuerySpecification> GetWorkItemSpecificationsForProject(string projectName)
        {
            // WorkItemQuerySpecifications must be loaded first, since Where throws
            // ArgumentNullException on a null source. Both results are deferred queries, evaluated
            // again on each enumeration.
            var relevantSpecs = WorkItemQuerySpecifications.Where(record => record.TeamProjectName == projectName);
            if (relevantSpecs.Any())
            {
                return relevantSpecs;
            }
            
            // When a project has no rows, each Generic row is copied with TeamProjectName
            // replaced. A Generic row queried for "Alpha" comes back labelled "Alpha", and the
            // stored row keeps "Generic".
            return WorkItemQuerySpecifications.Where(record => record.TeamProjectName == _genericProjectName).Select(
                record =>
                new WorkItemQuerySpecification()
                    {
                        Id = record.Id,
                        TeamProjectName = projectName,
                        WiqlSpecification = record.WiqlSpecification,
                        WorkItemType = record.WorkItemType,
                        EventName = record.EventName
                    });
        }

        public IEnumerable<WorkItemQuerySpecification> LoadFromXMLFile(string filePath)
        {
            // Returns null when the path is null or the file is missing, which InitializeFromTable
            // treats as failure.
            return base.DeSerializeFromFile<WorkItemQuerySpecification>(filePath);
        }

        public void SaveToXMLFile(string filePath)
        {
            base.SerializeToFile(filePath, WorkItemQuerySpecifications as List<WorkItemQuerySpecification>);
        }
    }
}
