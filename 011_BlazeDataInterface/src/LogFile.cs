namespace BlazeDataInterface
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Class for keeping track of individual log files and their associated
    /// point values.
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LogFile() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogFile(string localFilePath, int contestID, int points)
        {
            // FullPath is resolved against the current directory at construction time.
            this.FullPath = Path.GetFullPath(localFilePath);
            this.PointSchemaVersion = contestID;
            // UTC, matching what the repository and IsValid compare against.
            this.LastModified = File.GetLastWriteTimeUtc(localFilePath);
            // Empty service type keeps GetKey's prefix empty so the key is just the path.
            this.PointsServiceType = "";
            this.Points = points;
        }

        /// <summary>
        /// Stores the service type name so GetKey can tell points from different service types
        /// apart for the same log.
        /// </summary>
        public LogFile(Type serviceType, string localFilePath, int contestID, int points)
        {
            this.FullPath = Path.GetFullPath(localFilePath);
            this.PointSchemaVersion = contestID;
            this.LastModified = File.GetLastWriteTimeUtc(this.FullPath);
            this.PointsServiceType = serviceType.Name;
            this.Points = points;
        }

        /// <summary>
        /// The amount of points for a given log at a the point schema version.
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// The timestamp when the local copy of the log was last modified.
        /// </summary>
        /// <remarks>
        /// This must be UTC for expected functionality.  The cache monitors
        /// for timestamps that do not match the Last Write Time of the local log.
        /// </remarks>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// The version of the schema that the points are for.
        /// </summary>
        public int PointSchemaVersion { get; set; }

        /// <summary> 
        /// The complete path of the log.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// The name of the service type the points came from.
        /// </summary>
        public string PointsServiceType { get; set; }

        /// <summary>
        /// Weak construct to return this LogFile as a key that
        /// can be used with the cache.
        /// </summary>
        public virtual Tuple<string, int> GetKey()
        {
            // The service type name is prefixed onto the path, so these keys differ from the
            // repository's path-only keys whenever a type is set.
            return KeyMaker(this.PointsServiceType + this.FullPath, this.PointSchemaVersion);
        }

        /// <summary>
        /// Default far the Getkey for derived classes.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="schemaVersion"></param>
        public static Tuple<string, int> KeyMaker(string source, int schemaVersion)
        {
            return new Tuple<string, int>(source, schemaVersion);
        }

        /// <summary>
        /// Utility version of GetKey that allows the caller to specify a contest id.
        /// </summary>
        /// <param name="contestID">The schema version that the points should reference</param>
        /// <returns>A tuple that can be used as a hashtable key</returns>
        public virtual Tuple<string, int> MakeKeyForContestSubkey(int contestID)
        {
            return new Tuple<string, int>(this.PointsServiceType + this.FullPath, contestID);
        }

        /// <summary>
        /// Checks if a cache entry is valid by testing whether
        /// LastModified = File.GetLastWriteTimeUtc( FullPath )
        /// </summary>
        /// <returns>Whether the entry is valid.</returns>
        public virtual bool IsValid()
        {
            // Empty path, missing file and changed write time all count as invalid.
            if (!string.IsNullOrEmpty(this.FullPath))
            {
                if (File.Exists(this.FullPath))
                {
                    if (this.LastModified.Equals(File.GetLastWriteTimeUtc(this.FullPath)))
                    {
                        return true;                    
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Combines two points values for the same log / schema.
        /// </summary>
        /// <param name="source">The entry to draw points from.</param>
        public virtual void AddPoints(LogFile source)
        {
            if (source != null)
            {
                this.Points += source.Points;

                // Keeps the newer timestamp so the merged entry matches the most recent source.
                if (source.LastModified > this.LastModified)
                {
                    this.LastModified = source.LastModified;
                }
            }
            
        }
    }
}
