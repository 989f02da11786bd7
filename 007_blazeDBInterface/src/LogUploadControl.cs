/*
 * Collects Blaze temp log files from the logging directory and uploads each to the database
 * through DBLogUpload, passing along the aggregate CSV path. SetConnectionString must be called
 * first, since every upload opens a DBLogUpload with the stored string. AggregateLogs returns the
 * files whose upload succeeded. CheckForUpgrade appends data from the older aggregatedata.csv to
 * the current aggregate file and removes the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogFileControl;

namespace blazeDBInterface
{
    public static class LogUploadControl
    {
        private static string _connectionString;
        private static string _aggregateFileName;
        
        public static void SetConnectionString(string connectionString)
        {
            _connectionString = connectionString;
        }

        public static string AggregateFileName
        {
            get
            {
                // When the logging directory is known, the path is rebuilt on every read,
                // replacing any value set earlier. When it is unknown, the last stored value,
                // possibly null, is returned after logging.
                if (BlazeFileLoggerFactory.LogDirectoryPath != null)
                {
                    _aggregateFileName = Path.Combine(BlazeFileLoggerFactory.LogDirectoryPath, "aggregatedata_16.csv");
                }
                else
                {
                    Log4NetUploadControlErrorLog4Net.Error("Could not identify logging directory in Record object");
                }
                return _aggregateFileName;
            }
            set { _aggregateFileName = value; }
        }

        public static List<string> AggregateLogs(string currentLogFileToSkipWhenAggregating)
        {
            var outputFilePath = AggregateFileName;
            var uploadedFileList = new List<string>();

            if (outputFilePath != null)
            {
                string logdirpath = Path.GetDirectoryName(outputFilePath);
                if (logdirpath != null)
                {
                    // Matches full paths that contain blazetemp and end in .log. The file
                    // currently being written is excluded below by a case-insensitive comparison
                    // of the whole path.
                    var inputFiles = (from string f in Directory.GetFiles(logdirpath).AsEnumerable()
                                      where f.Contains("blazetemp") && f.EndsWith(".log")
                                      select f).ToList();

                    // An IOException stops the loop, but files already uploaded are still returned
                    // in the list.
                    try
                    {
                        foreach (var filename in inputFiles)
                        {
                            if (!string.Equals(filename, currentLogFileToSkipWhenAggregating,
                                               StringComparison.InvariantCultureIgnoreCase))
                                if (setupAndRunDBUpload(outputFilePath, filename))
                                {
                                    uploadedFileList.Add(filename);
                                }
                        }
                    }
                    catch (IOException err)
                    {
                        Log4NetUploadControlErrorLog4Net.Error("Error updating aggregate log file " + outputFilePath + err);
                    }
                }
                else
                {
                    Log4NetUploadControlErrorLog4Net.Error("Could not identify directory to aggregate logs");
                }
            }
            return uploadedFileList;
        }

        private static bool setupAndRunDBUpload(string aggregateFileName, string name)
        {
            bool retVal = false;
            // A new uploader is created and disposed for each file. Any exception during the
            // upload is logged and counts as a failure, so the loop goes on to the next file.
            using (DBLogUpload uploader = new DBLogUpload(_connectionString))
            {
                try
                {
                    retVal = uploader.UploadFromLogFile(name, aggregateFileName);
                }
                catch (Exception err)
                {
                    Log4NetUploadControlErrorLog4Net.Error("Error uploading to database" + err);
                }
            }
            return retVal;
        }

        private static Log4NetWrapper Log4NetUploadControlErrorLog4Net
        {
            set
            {
            }
            get
            {
                // Each access builds and configures a fresh wrapper; assignments to the property
                // are ignored.
                Log4NetWrapper ret = new Log4NetWrapper();
                ret.SetupLog("Blaze");
                return ret;
            }

        }

        public static void CheckForUpgrade()
        {
            // Unlike AggregateFileName, this needs LogDirectoryPath set, because Path.Combine
            // throws ArgumentNullException for a null part.
            var oldfilename = Path.Combine( BlazeFileLoggerFactory.LogDirectoryPath, "aggregatedata.csv");
            if (File.Exists(oldfilename))
            {
                moveAggregateData(oldfilename,AggregateFileName);
            }
         }

        /// <summary>
        /// Append the contents of the old aggregate file to the new one, then delete the old file.
        /// </summary>
        private static void moveAggregateData(string old_aggregatefile, string new_aggregatefile)
        {
            // Set only after a complete copy, so the old file is deleted only when its contents
            // reached the new file.
            bool deletefile =false;
            try
            {
                // The new file is opened with FileMode.Append, which creates it when missing and
                // keeps its existing rows ahead of the copied ones.
                if (File.Exists(old_aggregatefile))
                {
                    //open the file for append
                    using (FileStream appendfile = new FileStream(new_aggregatefile, FileMode.Append, FileAccess.Write,
                                                                  FileShare.None))
                    {
                        FileStream oldfile = null;
                        try
                        {
                            //open file then copy 
                            oldfile = new FileStream(old_aggregatefile, FileMode.Open, FileAccess.Read, FileShare.None);
                            // Both streams use FileShare.None, so the copy proceeds only when no
                            // other handle holds either file.
                            try
                            {
                                oldfile.CopyTo(appendfile);
                                deletefile = true;
                            }
                            catch (IOException err)
                            {
                                Log4NetUploadControlErrorLog4Net.Error("Error trying to perform copy \n" + err);

                            }
                        }
                        catch (IOException err)
                        {
                            Log4NetUploadControlErrorLog4Net.Error("Error opening input file exclusively\n" + err);
                        }
                        finally
                        {
                            // closed before the finally below deletes it
                            if (oldfile != null)
                            {
                                oldfile.Dispose();
                            }
                        }
                    }
                }
            }
            catch (IOException err)
            {
                Log4NetUploadControlErrorLog4Net.Error("Error opening input file exclusively\n" + err);
            }
            finally
            {
               // If either file could not be opened or the copy failed, the old file stays in
               // place and a later CheckForUpgrade call tries again.
               if (deletefile)
                {
                    File.Delete(old_aggregatefile);
                }
            }
        }
    }
}
