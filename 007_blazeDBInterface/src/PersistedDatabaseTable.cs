/*
 * Base for connectors that cache a database table as an XML file in a Configuration folder next to
 * the assembly. It builds that path and judges whether the cached file is old enough to reload
 * from the database. It also offers generic XmlSerializer helpers to read and write a List<T>.
 * Derived connectors set configurationFilePath from their constructors and call
 * ConfigurationFileIsStale before deciding to query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using LogFileControl;

namespace blazeDBInterface
{
    public class PersistedDatabaseTable
    {
        private const string configurationFileDirectory = "Configuration";
        protected string configurationFilePath;
        /// <summary>
        /// Age in whole days at which ConfigurationFileIsStale reports the cached file as stale.
        /// </summary>
        protected int daysUntilStaleConfigFile = 1;
        public PersistedDatabaseTable()
        {

        }

        /// <summary>
        /// Default that always reports failure; the connectors here add their own Initialize
        /// overloads instead of overriding it.
        /// </summary>
        public virtual bool Initialize(string connectionString, string fileName)
        {
            return false;
        }


        protected string AssembleFilePath(string fileName)
        {
            // CodeBase is a file URI of the assembly that called this method. Unescaping its path
            // turns sequences such as %20 back into characters before the folder is taken.
            string path = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetCallingAssembly().CodeBase).Path)), configurationFileDirectory);
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (IOException)
            {
                path = null;
            }
            // The result is also stored in configurationFilePath, so the returned value and the
            // field agree.
            configurationFilePath = Path.Combine(path, fileName);
            return configurationFilePath;
        }

        /// <summary>
        /// Any failure counts as stale, and a missing file reports a 1601 write time, which also
        /// counts as stale. A file is stale once it is daysUntilStaleConfigFile whole days old.
        /// </summary>
        protected bool ConfigurationFileIsStale()
        {
            bool retVal = true;
            FileInfo fileinfo = null;
            try
            {
                fileinfo = new FileInfo(configurationFilePath);
            }
            catch (IOException)
            {
                PersistedDatabaseTableErrorLog4Net.Error("Count not get info for persistent file " + configurationFilePath);

            }
            if (fileinfo != null)
            {
                // For example, a file written 30 hours ago gives Days 1, which meets the default
                // of 1 and is stale, while one written 23 hours ago gives 0 and is fresh.
                retVal = DateTime.UtcNow.Subtract(fileinfo.LastWriteTimeUtc).Days >= daysUntilStaleConfigFile;
            }
            return retVal;
        }

        /// <summary>
        /// Load a list of records from a serialized XML file
        /// </summary>
        public virtual List<T> DeSerializeFromFile<T>(string filePath)
        {
            if (filePath != null && File.Exists(filePath))
            {
                var table = new List<T>();
                XmlSerializer tableSerializer = new XmlSerializer(typeof(List<T>));
                using (TextReader fileReader = new StreamReader(filePath))
                using (XmlReader xmlReader = XmlReader.Create(fileReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    table = (List<T>)tableSerializer.Deserialize(xmlReader);
                    if (table != null)
                    {
                        return table;
                    }
                }
            }
            // Null means no path, no file, or a null deserialization result.
            return null;
        }

        /// <summary>
        /// Save the given data List into a serialized XML file
        /// </summary>
        public virtual void SerializeToFile<T>(string filePath, List<T> dataList)
        {
            if (filePath != null)
            {
                XmlSerializer tableSerializer = new XmlSerializer(typeof(List<T>));
                // StreamWriter replaces any existing file at the path.
                using (TextWriter fileWriter = new StreamWriter(filePath))
                {
                    tableSerializer.Serialize(fileWriter, dataList);
                }
            }
        }

        /// <summary>
        /// Logger for errors while persisting configuration tables
        /// </summary>
        public static Log4NetWrapper PersistedDatabaseTableErrorLog4Net
        {
            set
            {
            }
            get
            {
                Log4NetWrapper ret = new Log4NetWrapper();
                ret.SetupLog("Blaze");
                return ret;
            }

        }
    }
}
