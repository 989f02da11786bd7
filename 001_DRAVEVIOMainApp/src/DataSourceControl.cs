using System;
using System.Collections.Generic;
using Blaze.DependencyInjection;
using BlazeDataInterface;
using DataSourceTFS;
using collector;
using blazeDBInterface;
using EnvDTE80;
using DRAVEVIO.MainApp.Properties;
using DRAVEVIO.MainApp.ViewModel;
using System.Data.SqlClient;

namespace DRAVEVIO.MainApp
{
    /// <summary>
    /// This class looks after the lifecycle of all the data sources that are used to feed into the blaze front end.
    /// It keeps track of the current active data sources and what log files they generate. It is also responsible
    /// for initialising them. At the moment it is pretty ineffecient in how it queries for the data source types,
    /// but means we can use the same code for TFS and JIRA data sources.
    /// </summary>
    public class DataSourceControl
    {
        /// <summary> List of the current data source objects in use </summary>
        private static Dictionary<string, IDataRetrievalControlService> _dataSourceObjects;

        /// <summary> Mapping of from log file name to the datasource objects that 
        /// create those files. This shouldn't really be needed anymore,
        /// but is in here anyway because it's not clear how we will need to use it in future.
        /// We can probably delete this later if necessary.
        /// </summary>
        private static Dictionary<string, IDataRetrievalControlService> _dataSourceLogFileMap;

        /// <summary> Link back to the application object for accessing the solution explorer. </summary>
        private EnvDTE80.DTE2 _applicationObj;


        /// <summary>
        /// Sets up the data source map to use nice strings to indicate what the methods are
        /// for those data sources
        /// </summary>
        /// <param name="applicationObject"></param>
        public void SetupDataSources(ref DTE2 applicationObject, BlazeViewModel viewModel)
        {
            // All maps are recreated here, which drops any data sources and log mappings from an
            // earlier call.
            _applicationObj = applicationObject;
            _dataSourceObjects = new Dictionary<string, IDataRetrievalControlService>();
            _dataSourceLogFileMap = new Dictionary<string, IDataRetrievalControlService>();

            // Add TFS Datasource
            String dataSourceName = "WorkItemDataRetrievalControl";
            var connectionStrController = connectionStrings.Instance;
            connectionStrController.Initialize(Settings.Default.DBConnectionConfig);
            var dataSourceTFS = new WorkItemDataRetrievalControl(connectionStrController.GetConnectionString());

            // A source is registered only if its setup reports success; the name is the dictionary
            // key, so calling this twice without reset would throw on duplicates.
            if (dataSourceTFS.SetupDataCollection(null))
            {
                _dataSourceObjects.Add(dataSourceName, dataSourceTFS);
            }

            // Add the Jenkins data source
            String jenkinsSourceName = "JenkinsTeamDataRetrievalControl";
            var jenkinsDataSource = new Blaze.DataSource.Jenkins.JenkinsTeamDataRetrievalControl(viewModel);
            // Passing null means the Jenkins logger gets a null directory from this path.
            if (jenkinsDataSource.SetupDataCollection(null))
            {
                _dataSourceObjects.Add(jenkinsSourceName, jenkinsDataSource);
            }
            // Add another data source for generating collector data
            String collectorSourceName = "CollectorDataRetrievalControl";
            var collectorDataSource = new CollectorDataRetrievalControl();

            if (collectorDataSource.SetupDataCollection(null))
            {
                _dataSourceObjects.Add(collectorSourceName, collectorDataSource);
            }

       
        }

        /// <summary>
        /// For each data source, attempt to start log generation. If there is no file, then
        /// the data source is still added but without a mapping.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Start(Object sender, EventArgs e)
        {
            foreach (IDataRetrievalControlService ds in _dataSourceObjects.Values)
            {
                String logFilePath = ds.StartDataCollection(ref _applicationObj);
                // A null path means the source has no file yet; duplicates are skipped so one file
                // maps to the first source that reported it.
                if (logFilePath != null && !_dataSourceLogFileMap.ContainsKey(logFilePath))
                {
                    _dataSourceLogFileMap.Add(logFilePath, ds);
                }
            }
        }

        /// <summary>
        /// Stop generating data for each of the data sources
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Stop(Object sender, EventArgs e)
        {
            foreach (IDataRetrievalControlService ds in _dataSourceObjects.Values)
            {
                ds.StopDataCollection();
            }
        }

        /// <summary>
        /// For each data source generate a log file that is then stored in the _dataSourceMap
        /// </summary>
        public static List<string> GenerateDataFromQueryableSources()
        {
            List<string> logFilesProduced = new List<string>();

            // Works on a copy of the source list, so sources registered during the loop are not
            // queried this round.
            foreach (IDataRetrievalControlService ds in GetDataServices())
            {
                string logFilePath = ds.DoQueryToGenerateLog();
                if (logFilePath != null)
                {
                    // A file first seen here is added so later uploads and point updates include
                    // it.
                    if (!_dataSourceLogFileMap.ContainsKey(logFilePath))
                    {
                        _dataSourceLogFileMap.Add(logFilePath, ds);
                    }
                    logFilesProduced.Add(logFilePath);
                }
            }

            return logFilesProduced;
        }
        /// <summary>
        /// Return a list of log file names
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLogFileNames()
        {
            List<string> logList = new List<string>();
            if (_dataSourceLogFileMap != null)
            {
                logList.AddRange(_dataSourceLogFileMap.Keys);
            }
            return logList;
        }

        /// <summary>
        /// Return the list of current data source objects
        /// </summary>
        /// <returns></returns>
        public static List<IDataRetrievalControlService> GetDataServices()
        {
            List<IDataRetrievalControlService> dataServices = new List<IDataRetrievalControlService>();
            if (_dataSourceObjects != null)
            {
                dataServices.AddRange(_dataSourceObjects.Values);
            }
            return dataServices;
        }

        /// <summary>
        /// For each data source that is connected to a log file, send the log file off to the data source
        /// for parsing and uploading to the database
        /// </summary>
        /// <param name="dbConnectionStr"></param>
        /// <returns>Log files that have been uploaded</returns>
        public static List<String> UploadLogsForDataSources(String dbConnectionStr)
        {
            List<String> filesSent = new List<string>();
            // Each file is uploaded by the source that created it; a SQL failure for one file
            // skips only that file.
            foreach (String fileName in _dataSourceLogFileMap.Keys)
                try
                {
                    filesSent.AddRange(_dataSourceLogFileMap[fileName].UploadDataFromLog(dbConnectionStr));
                }
                catch (SqlException)
                {
                    // loss of sql - ignore
                }
            return filesSent;
        }

        /// <summary>
        /// Updates the points for the passed log files using the viewmodel passed in.
        /// </summary>
        /// <param name="dbConnectionStr"></param>
        /// <param name="contests"></param>
        /// <returns></returns>
        public static List<int> UpdatePointsForDataSources(String dbConnectionStr, List<ContestList> contests)
        {
            List<int> pointsAssigned = new List<int>();
            foreach (string fileName in _dataSourceLogFileMap.Keys)
            {
                foreach (ContestList cl in contests)
                {
                    // Only contests that have not ended, compared in UTC, get new points.
                    if (cl.EndDate >= DateTime.UtcNow)
                    {
                        try
                        {
                            // Every log file is scored against every running contest, so one file
                            // can add several entries to the result.
                            pointsAssigned.Add(_dataSourceLogFileMap[fileName].UpdatePointsForLogFile(fileName, cl, dbConnectionStr));
                        }
                        catch (SqlException)
                        {
                            // loss of SQL means we cannot do this right now. Try again later
                        }
                    }
                }
            }

            return pointsAssigned;
        }
    }
}
