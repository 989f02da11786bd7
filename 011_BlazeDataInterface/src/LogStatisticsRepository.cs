namespace BlazeDataInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Serialization;
    
    /// <summary>
    /// Class for keeping track of data points received from services for individual 
    /// logfiles.  Also allows for serialization of all logs to the disk.
    /// </summary>
    /// <remarks>
    /// This class is thread-safe.  Public facing methods take the fileName of a logfile.  
    /// IsValid(...) uses the LastModified time to validate that the data in the cache
    /// is current.
    /// </remarks>
    public class LogStatisticsRepository
    {
        /// <summary>
        /// A map from ( FullPath, PointSchemaVersion ) to Points
        /// </summary>
        private Dictionary<Tuple<string, int>, int> _pointMap;

        /// <summary>
        /// Map containing aggregate information about a contest id across all logs.
        /// </summary>
        private Dictionary<int, int> _pointSchemaMap;

        /// <summary>
        /// A cache for remembering if a file is still current.
        /// </summary>
        private Dictionary<string, DateTime> _lastModifiedMap;

        /// <summary>
        /// A reader writer lock.
        /// </summary>
        private ReaderWriterLockSlim lockObject;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogStatisticsRepository()
        {
            // Keys compare paths case-insensitively, so paths differing only in case share one
            // entry.
            _pointMap = new Dictionary<Tuple<string, int>, int>(new PointKeyComparer());
            _pointSchemaMap = new Dictionary<int, int>();
            // Uses the same case-insensitive rule as the point map so DeleteFile and MergePoints
            // clear matching entries in both.
            _lastModifiedMap = new Dictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);
            lockObject = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Retrieves the points for a given contest schema.
        /// </summary>
        /// <param name="pointsSchemaVersion">The contest id to lookup points over</param>
        /// <returns>
        /// Either the number of points calculated for a given contest schema, 0 if none
        /// could be found -1 on read lock timeout.
        /// </returns>
        public int GetPoints(int pointsSchemaVersion)
        {
            int result;
            // With an infinite timeout this only fails by throwing, so the -1 branch is not
            // reached in practice.
            if (lockObject.TryEnterReadLock(Timeout.Infinite))
            {
                try
                {
                    // This map holds the running total of one schema version across all cached
                    // logs.
                    if (!_pointSchemaMap.TryGetValue(pointsSchemaVersion, out result))
                    {
                        result = 0;
                    }
                }
                finally
                {
                    lockObject.ExitReadLock();
                }
            }
            else
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Get the points aggregated for a specific log file.
        /// </summary>
        /// <param name="logFileName">The name of log file</param>
        /// <param name="pointsSchemaVersion">The contest schema to use</param>
        /// <returns>The points awarded to 'logFileName' for contest 'pointsSchemaVersion'</returns>
        public int GetPoints(string logFileName, int pointsSchemaVersion)
        {
            int result;
            // Keys hold full paths, so relative names are resolved against the current directory
            // before lookup.
            string fullPath = Path.GetFullPath(logFileName);
            if (lockObject.TryEnterReadLock(Timeout.Infinite))
            {
                try
                {
                    if (!_pointMap.TryGetValue(LogFile.KeyMaker(fullPath, pointsSchemaVersion), out result))
                    {
                        result = 0;
                    }
                }
                finally
                {
                    lockObject.ExitReadLock();
                }
            }
            else
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Tries to lookup the last time a log was modified.
        /// </summary>
        /// <param name="logFileName">The log to check</param>
        /// <returns>The last write timestamp recorded by the cache</returns>
        public DateTime GetLastModified(string logFileName)
        {
            DateTime result;
            string fullPath = Path.GetFullPath(logFileName);

            if (lockObject.TryEnterReadLock(Timeout.Infinite))
            {
                try
                {
                    if (!_lastModifiedMap.TryGetValue(fullPath, out result))
                    {
                        // MinValue marks a log the cache has never recorded.
                        result = DateTime.MinValue;
                    }
                }
                finally
                {
                    lockObject.ExitReadLock();
                }
            }
            else
            {
                result = DateTime.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Sets the total points for a given log and contest schema.  If adding points
        /// to an existing record is desired see AddPoints(...)
        /// </summary>
        /// <param name="logFileName">The log points are being applied to</param>
        /// <param name="pointsSchemaVersion">The contest schema that is being correlated to</param>
        /// <param name="points">The amount of points that were calculated for those parameters</param>
        /// <remarks>
        /// This method reads the current last write time of the log file and stores that.
        /// </remarks>
        public void SetPoints(string logFileName, int pointsSchemaVersion, int points)
        {

            string fullPath = Path.GetFullPath(logFileName);
            // UTC is stored because IsValid compares against GetLastWriteTimeUtc; a local time
            // would never match.
            DateTime lastModified = File.GetLastWriteTimeUtc(fullPath);

            SetPoints(fullPath, lastModified, pointsSchemaVersion, points);
        }

        /// <summary>
        /// Sets the total points for a given log and contest schema.  If adding points
        /// to an existing record is desired see AddPoints(...)
        /// </summary>
        /// <param name="fullPath">The full path to the log where the points are being applied.</param>
        /// <param name="lastModified">The timestamp of the last modified time of the log.</param>
        /// <param name="pointsSchemaVersion">The contest schema that is being correlated to</param>
        /// <param name="points">The amount of points that were calculated for those parameters</param>
        private void SetPoints(string fullPath, DateTime lastModified, int pointsSchemaVersion, int points)
        {
            // A plain tuple key; case-insensitive matching comes from the dictionary's comparer,
            // not the key.
            Tuple<string, int> key = Tuple.Create(fullPath, pointsSchemaVersion);
            if (lockObject.TryEnterWriteLock(Timeout.Infinite))
            {
                try
                {
                    // Handles the case that a value exists for this key currently.
                    int oldValue;
                    // The old value is read so the schema total can swap it out instead of
                    // counting both.
                    if (!_pointMap.TryGetValue(key, out oldValue))
                    {
                        oldValue = 0;
                    }

                    _pointMap[key] = points;

                    int curCount = 0;
                    if (!_pointSchemaMap.TryGetValue(pointsSchemaVersion, out curCount))
                    {
                        _pointSchemaMap[pointsSchemaVersion] = points;
                    }
                    else
                    {
                        // Replaces this log's share of the total: total 30 with old 10 and new 4
                        // becomes 24.
                        _pointSchemaMap[pointsSchemaVersion] = curCount - oldValue + points;
                    }

                    _lastModifiedMap[fullPath] = lastModified;
                }
                finally
                {
                    lockObject.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Adds points to an existing value, or if there is not a value existing for
        /// the cache location sets the points as the value.
        /// </summary>
        public void AddPoints(string logFileName, int pointsSchemaVersion, int points)
        {
            string fullPath = Path.GetFullPath(logFileName);
            DateTime lastModified = File.GetLastWriteTimeUtc(fullPath);
            Tuple<string, int> key = Tuple.Create(fullPath, pointsSchemaVersion);

            if (lockObject.TryEnterWriteLock(Timeout.Infinite))
            {
                try
                {
                    int curvalue;
                    // Unlike SetPoints, points are added on top of both the schema total and this
                    // log's value.
                    if (!_pointSchemaMap.TryGetValue(pointsSchemaVersion, out curvalue))
                    {
                        curvalue = 0;
                    }

                    int existing;
                    if (!_pointMap.TryGetValue(key, out existing))
                    {
                        existing = 0;
                    }

                    _pointSchemaMap[pointsSchemaVersion] = curvalue + points;
                    _pointMap[key] = existing + points;
                    _lastModifiedMap[fullPath] = lastModified;
                }
                finally
                {
                    lockObject.ExitWriteLock();
                }
            }

        }

        /// <summary>
        /// Removes any points relating to 'logFileName' and removes it from the last modified cache.
        /// </summary>
        /// <param name="logFileName">The file to remove</param>
        public void DeleteFile(string logFileName)
        {
            string fullPath = Path.GetFullPath(logFileName);
            if (lockObject.TryEnterWriteLock(Timeout.Infinite))
            {
                try
                {
                    // Collected into a list first because the point map cannot be changed while
                    // enumerating its keys.
                    List<Tuple<string, int>> toDrop = _pointMap.Keys.Where(key => StringComparer.InvariantCultureIgnoreCase.Equals(fullPath, key.Item1)).ToList();
                    foreach (Tuple<string, int> item in toDrop)
                    {
                        // Keeps the schema total in step by subtracting this log's share before
                        // the entry goes away.
                        _pointSchemaMap[item.Item2] -= _pointMap[item];
                        // A total dropping to zero removes the schema, so GetPoints then falls
                        // back to its default 0.
                        if (_pointSchemaMap[item.Item2] == 0)
                        {
                            _pointSchemaMap.Remove(item.Item2);
                        }

                        _pointMap.Remove(item);
                    }

                    _lastModifiedMap.Remove(fullPath);
                }
                finally
                {
                    lockObject.ExitWriteLock();
                }
            }

        }

        /// <summary>
        /// Checks to see if a cache entry exists and is valid with respect to the last modified time for that log file.
        /// </summary>
        public bool IsValid(string fileName)
        {
            string fullPath = Path.GetFullPath(fileName);
            DateTime lastModified = File.GetLastWriteTimeUtc(fullPath);
            if (lockObject.TryEnterReadLock(Timeout.Infinite))
            {
                try
                {
                    DateTime time;
                    if (_lastModifiedMap.TryGetValue(fullPath, out time))
                    {
                        // An exact match is required; any later write to the log invalidates the
                        // entry.
                        return lastModified.Equals(time);
                    }
                }
                finally
                {
                    lockObject.ExitReadLock();
                }
            }

            // Also reached when the file has no cache entry.
            return false;
        }

        /// <summary>
        /// Serializes the cache to the disk.
        /// </summary>
        /// <param name="fileName">Path to save to</param>
        public void Save(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LogFileEntries));
            LogFileEntries entries = new LogFileEntries();
            if (lockObject.TryEnterReadLock(Timeout.Infinite))
            {
                try
                {
                    // Each point key's path must also be in the last-modified map, or the indexer
                    // throws; every writer here sets both together.
                    entries.Entries = _pointMap.Keys.Select(key => new LogFile()
                    {
                        FullPath = key.Item1,
                        PointSchemaVersion = key.Item2,
                        LastModified = _lastModifiedMap[key.Item1],
                        Points = _pointMap[key]
                    }).ToArray();

                    // FileMode.Create replaces any earlier save; the read lock stays held while
                    // writing so the snapshot cannot change mid-save.
                    using (StreamWriter writer = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None)))
                    {
                        serializer.Serialize(writer, entries);
                    }
                }
                finally
                {
                    lockObject.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Merges the points from one log file to another.
        /// </summary>
        /// <param name="sourceFile">The file to merge the points from</param>
        /// <param name="destinationFile">The file to merge the points into</param>
        public void MergePoints(string sourceFile, string destinationFile)
        {
            String fullSourceFilePath = Path.GetFullPath(sourceFile);
            string fullDestinationFile = Path.GetFullPath(destinationFile);
            // The destination's current write time is taken because the merged entry now describes
            // that file.
            DateTime lastModified = File.GetLastWriteTimeUtc(fullDestinationFile);
            if (lockObject.TryEnterWriteLock(Timeout.Infinite))
            {
                try
                {
                    // Only the point map is moved; schema totals are left as they are since the
                    // points just change owner.
                    List<Tuple<string, int>> existing = _pointMap.Keys.Where(key => StringComparer.InvariantCultureIgnoreCase.Equals(fullSourceFilePath, key.Item1)).ToList();
                    foreach (Tuple<string, int> key in existing)
                    {
                        int contestID = key.Item2;
                        int oldPoints;
                        if (!_pointMap.TryGetValue(key, out oldPoints))
                        {
                            oldPoints = 0;
                        }

                        int curPoints;
                        Tuple<string, int> targetKey = LogFile.KeyMaker(fullDestinationFile, contestID);
                        if (!_pointMap.TryGetValue(targetKey, out curPoints))
                        {
                            curPoints = 0;
                        }

                        // Points for the same schema are added, so source 5 into destination 7
                        // gives 12.
                        _pointMap[targetKey] = curPoints + oldPoints;
                        _pointMap.Remove(key);
                    }

                    _lastModifiedMap[fullDestinationFile] = lastModified;
                    _lastModifiedMap.Remove(fullSourceFilePath);
                }
                finally
                {
                    lockObject.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Attempts to read the points cache from disk.
        /// </summary>
        /// <param name="fileName">The serialized cache file</param>
        /// <returns>Return a collection of log file paths that are invalid.</returns>
        /// <remarks>
        /// While this function is in progress it is taking a write lock on the cache. 
        /// It is highly recommended that this method be called on initialization if 
        /// used and definitely not while the cache is being used.
        /// </remarks>
        public Collection<string> LoadFromFile(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LogFileEntries));
            Collection<string> results = new Collection<string>();
            LogFileEntries entries;
            try
            {

            // ReadWrite sharing lets the cache file be read while another handle has it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                entries = serializer.Deserialize(reader) as LogFileEntries;
            }
            }
            catch (InvalidOperationException ex)
            {
                // If this happens we're in trouble, it generally means the xml read off disk is
                // malformed somehow.  Add a  safety net here to
                // start up more smoothly if that happens.
                if (File.Exists(fileName))
                {
                    // The unreadable cache file is emptied so the next load does not hit the same
                    // content; the exception is still rethrown.
                    using (FileStream _ = new FileStream(fileName, FileMode.Truncate, FileAccess.Write, FileShare.None))
                    {
                    }
                }

                throw ex;
            }

            // Each entry goes through SetPoints, so schema totals are rebuilt from the per-log
            // values rather than read from disk.
            foreach (LogFile entry in entries.Entries)
            {
                SetPoints(entry.FullPath, entry.LastModified, entry.PointSchemaVersion, entry.Points);
                // Stale or missing logs stay in the cache; their paths are returned so the caller
                // can recompute them.
                if (!entry.IsValid())
                {
                    results.Add(entry.FullPath);
                }
            }

            return results;
        }

        /// <summary>
        /// This class is a temporary container when loading and saving
        /// the cache to an XML file.
        /// </summary>
        [XmlRoot("LogStatisticsRepository", IsNullable = false)]
        public class LogFileEntries
        {
            /// <summary>
            /// The individual log file entries.
            /// </summary>
            [XmlArray("LogFiles")]
            public LogFile[] Entries { get; set; }
        }

        /// <summary>
        /// An EqualityComparer to define when a point cache key is the
        /// same.
        /// </summary>
        private class PointKeyComparer : IEqualityComparer<Tuple<string, int>>
        {
            /// <summary>
            /// String Comparer to use when comparing the full path of the logs.
            /// </summary>
            private StringComparer _pathComparer;

            /// <summary>
            /// Creates a default instance of the comparer that compares Invariant Case insensitive.
            /// </summary>
            public PointKeyComparer() : this(StringComparer.InvariantCultureIgnoreCase) { }
            
            /// <summary>
            /// Creates an instance with a provided path comparison string.
            /// </summary>
            /// <param name="pathComparer">Path comparison string to use.</param>
            public PointKeyComparer(StringComparer pathComparer) {
                // This comparer drives both Equals and GetHashCode, so equal paths always hash
                // alike.
                _pathComparer = pathComparer;
            }

            /// <summary>
            /// Defines the semantics of whether a pair of cache keys
            /// are the same.
            /// </summary>
            /// <param name="x">A potential cache key</param>
            /// <param name="y">A pototenial cache key</param>
            /// <returns>Whether two entries represent the same key.</returns>
            public bool Equals(Tuple<string, int> x, Tuple<string, int> y)
            {
                return this._pathComparer.Equals(x.Item1, y.Item1) && x.Item2 == y.Item2;
            }

            /// <summary>
            /// HashCode for the potential key.
            /// </summary>
            /// <param name="obj">A potential cache key</param>
            /// <returns>The hashcode for obj</returns>
            public int GetHashCode(Tuple<string, int> obj)
            {
                // Path hash and schema version are combined with XOR.
                return this._pathComparer.GetHashCode(obj.Item1) ^ obj.Item2.GetHashCode();
            }
        }
    }
}
