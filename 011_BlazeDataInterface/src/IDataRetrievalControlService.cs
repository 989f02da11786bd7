namespace BlazeDataInterface
{
    using blazeDBInterface;
    using System;
    using System.Collections.Generic;
    using EnvDTE80;

    /// <summary>
    /// Controls log collection through the development environment automation object and uploads
    /// log data and points to the database.
    /// </summary>
    public interface IDataRetrievalControlService
    {
        /// <summary>
        /// Indicated whether log data is actively being collected
        /// </summary>
        bool DataCollectionIsActive { get; }

        /// <summary>
        /// Sets up log directory and blaze directory
        /// </summary>
        /// <param name="logDirectoryPath"></param>
        bool SetupDataCollection(string logDirectoryPath);

        /// <summary>
        /// Starts the blaze logger with a point to point connection.
        /// </summary>
        string StartDataCollection(ref DTE2 applicationObject);

        /// <summary>
        /// Perfoms the BLAZE query that captures SQL data.
        /// </summary>
        string DoQueryToGenerateLog();

        /// <summary>
        /// Stops the BLAZE logger.
        /// </summary>
        void StopDataCollection();


        /// <summary>
        /// This method reads data from a log and prepares that data to be stored in the database.
        /// </summary>
        /// <param name="dbConnectionString">The connection string to the central database.</param>
        /// <returns>A List of messages representing the uploaded log files</returns>
        List<string> UploadDataFromLog(String dbConnectionString, DateTime? startDateTime = default(DateTime?));


        /// <summary>
        /// Invokes the Log File Points Calculator and prepares for the database upload.
        /// </summary>
        /// <param name="filePath">The full path to the log file</param>
        /// <param name="contestRecord">An object containing the Competition Level (what the querty pointsToGenerateLog slider was set to)</param>
        /// <param name="dbConnectionString">The connection string to the Blaze database.</param>
        int UpdatePointsForLogFile(string filePath, ContestList contestRecord, String dbConnectionString);
        
    } 
}
