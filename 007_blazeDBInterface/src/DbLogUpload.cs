using System;
using System.Collections.Generic;
using System.Linq;

namespace blazeDBInterface
{
    using LogFileControl;
    using System.IO;
    /// <summary>
    /// Uploads a comma-separated log file to the Logs table in 200-line blocks, recording the last
    /// committed line so a later run resumes there instead of resending.
    /// </summary>
    class DBLogUpload : IDisposable
    {
        FileReadRecoveryLocation RecoveryBlock;
        string logFileNameBeingUploaded;
        List<string> fileBuffer;
        int committedLineNumber;
        private bool _disposed;
        /// <summary>
        /// Each access builds and configures a new logger; the setter discards its value.
        /// </summary>
        private static Log4NetWrapper DbLog4NetUploadErrorLog4Net
        {
            get
            {
                Log4NetWrapper LogUploadErrorLogger = new Log4NetWrapper();
                LogUploadErrorLogger.SetupLog("Blaze");
                return LogUploadErrorLogger;
            }
            set { ;}
        }
        String connectionString;


        /// <summary>
        /// 
        /// </summary>
        /// <param name="connectionStrP">A connection string of the form returned by blazeDB</param>
        public DBLogUpload(String connectionStrP)
        {
            if (connectionStrP != null)
            {
                connectionString = connectionStrP;
            }
        }

        /// <summary>
        /// Returns false without throwing only for SQL error 8152 (string too long), so the caller
        /// can divert that block to the .err file. Other SQL errors are logged and rethrown.
        /// </summary>
        public bool UploadLogDataInBulk (IEnumerable<Log> LogData)
        {
            bool submissionSucceeded = false;
            if (connectionString != null)
            {
                try
                {
                    using (blazeDBConnectionContext blazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        blazeDBConnectionContext.blazeDBConnection.Logs.InsertAllOnSubmit(LogData);
                        blazeDBConnectionContext.blazeDBConnection.SubmitChanges();
                        submissionSucceeded = true; // if submit succeeds, we're done.
        }
                }
                catch (System.Data.SqlClient.SqlException sqlEx)
                {
                    if (sqlEx.Number != 8152) //string exceeded permitted length
                    {// log and rethrow
                        DbLog4NetUploadErrorLog4Net.Error("Upload to database generated SQL exception: " + sqlEx.ToString());
                        throw sqlEx;
                       }
                }
            }
            return submissionSucceeded;
        }
        public bool UploadFromLogFile( String LogFileName, string aggregateFileName)
        {
            Boolean uploadSucceeded = false;
            // The whole file is read into memory while FileShare.None locks out writers. If the
            // file cannot be read whole, nothing is uploaded and false is returned.
            if (LogFileName != null  && File.Exists(LogFileName))
                {
                logFileNameBeingUploaded = LogFileName;        // save filename for dispose method.
                fileBuffer = new List<string>();
                      
                try
                {

                    using (StreamReader reader = new StreamReader(new FileStream(LogFileName, FileMode.Open, FileAccess.Read, FileShare.None)))
                    {
                        String line;
                        while ((line = reader.ReadLine()) != null)
                        {// copy file to buffer list.
                            fileBuffer.Add(line);
                        }

                    }
                }
                catch (IOException ioEx)
                {// log error with complete path to log file
                    DbLog4NetUploadErrorLog4Net.Error("Error reading file " + LogFileName + " to upload to database\n " + ioEx.ToString());
                    fileBuffer = null;  // nothing read counts, and Dispose saves no resume point
                    return uploadSucceeded;
                }

                string lastUUIDInLog = null;

                int lastUIID = 0;
                RecoveryBlock = new FileReadRecoveryLocation(LogFileName);
                committedLineNumber = 0;
                    // Resumes from a saved line if one exists; committedLineNumber and the
                    // recovery record always name the first line not yet uploaded or set aside
                    // in the .err file.
                    int startingPoint = RecoveryBlock.GetRecoveryLocation();
                    if (startingPoint > committedLineNumber)
                    {
                        committedLineNumber = startingPoint;
                    }
                    int nextLogPointer = committedLineNumber;

                try
                {
                    while (fileBuffer != null && nextLogPointer < fileBuffer.Count())
                    {//we haven't reached the EOF
                        // bulk copy
                        List<Log> LogBuffer = new List<Log>();
                        // Ends a block when the pointer reaches a multiple of 200. On resume from
                        // line 150 the first block is lines 150-199, then 200-399 and so on. Only
                        // the first 5 fields are used; lines with fewer fields are skipped.
                        do
                        {// read lines until we've filled a buffer or reached the EOF
                            try
                            {        // negotiate line split, parsing and conversions in a guarded try loop to prevent unparsable data from failing the loop.
                                String[] splitLine = fileBuffer[nextLogPointer++].Split(',');   //increment at end
                                DateTime EventDate = getEventDateFromLogField(splitLine[0]);
                                // A uuid lookup failure propagates from here to the outer catch,
                                // so the whole upload stops and saves its position instead of
                                // skipping that line.
                                lastUIID = getUIIDFromLogLine(out lastUUIDInLog, lastUUIDInLog, lastUIID, splitLine[1]);
                                Log LogRec = new Log(lastUIID, EventDate, splitLine[2], splitLine[3], splitLine[4]);
                                if (LogRec != null && LogRec.EventName != "(null)")
                                {
                                    // duplicates are left to the database SQL UNIQUE constraint
                                    LogBuffer.Add(LogRec);
                                }
                            }
                            catch (NullReferenceException)
                            {
                                // not a real problem, just an unwanted log value.
                            }
                            catch (IndexOutOfRangeException)
                            {
                                // not a real problem, just an unwanted log value.
                            }

                        } while (nextLogPointer % 200 > 0 && nextLogPointer < fileBuffer.Count());                        
                        // Lines are copied to the aggregate file only after the database accepts
                        // them, so the aggregate holds only uploaded lines.
                        if (UploadLogDataInBulk(LogBuffer))
                        {
                            saveToHistoricalFile(aggregateFileName, committedLineNumber, nextLogPointer);
                        }
                        else
                        {
                            // A rejected block is copied to the .err file instead.
                            String failedUploadFilename = LogFileName + ".err";
                            DbLog4NetUploadErrorLog4Net.Error("Upload data block from " + committedLineNumber.ToString() + " to line " + nextLogPointer.ToString() + "in file " + LogFileName + " failed due to database problem.  Records saved to file " + failedUploadFilename);
                            saveToHistoricalFile(failedUploadFilename, committedLineNumber, nextLogPointer);
                        }
                        // Either way the commit point moves past the block, so neither the
                        // aggregate nor a later .err write takes its lines again.
                        committedLineNumber = nextLogPointer;
                        RecoveryBlock.SaveRecoveryLocation(committedLineNumber);
                    }
                    // Only a full pass removes the recovery record. Any exception keeps it so the
                    // next run starts at committedLineNumber.
                    if (nextLogPointer.Equals(fileBuffer.Count()))// we've reached the end of the log file without a read error
                    {
                        RecoveryBlock.RemoveRecoveryRecord();   // get rid of recovery block 
                        uploadSucceeded = true;
                    }
                }
                catch (Exception ex)
                {// save the line last pushed successfully (committedLineNumber) and exit on all exceptions.
                    RecoveryBlock.SaveRecoveryLocation(committedLineNumber);
                    DbLog4NetUploadErrorLog4Net.Error("Upload of " + LogFileName + " aborted and saved to retry after exception " + ex.ToString());
                }
            }
            return uploadSucceeded;
        }

        /// <summary>
        /// Appends buffer lines startLine to endLine-1 (end exclusive). The return value is true
        /// whenever no exception is thrown.
        /// </summary>
        private bool saveToHistoricalFile(string filepath, int startLine, int endLine)
        {
            bool savingSucceeded = false;
            int startIndex = startLine;
            using (StreamWriter aggregateStream = new StreamWriter(new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.Read)))
            {
                while (startIndex < endLine)
                {// while the client may choose to keep a local history file, data is already persisted on the database.
                    aggregateStream.WriteLine(fileBuffer[startIndex++]);
                }
                savingSucceeded = true;
            }
            
            return savingSucceeded;
        }

        private DateTime getEventDateFromLogField(String dateField)
        {
            DateTime EventDate;
            // An unparsable date is stamped with the current UTC time, so the line is still
            // uploaded instead of dropped.
            if (!DateTime.TryParse(dateField, out EventDate))
            {
                EventDate = DateTime.UtcNow; // default, should never be doing this because of mistranslated dates
            }
            return EventDate;
        }

        /// <summary>
        /// This is a very convoluted function... given what it knows about the previous UUID and previous UIID (and a new potential UUID), it returns the 
        /// correct UIID, regardless of whether the passed uuID matched before, switched since the last call, or used to switchback after switched:
        /// Valid call combinations of these expectations are handled\
        /// 1) had UUID, want UUID (already have company at least; most normal), UIID unchanged
        /// 2) no option handles :had UUID, want UIID (probably not valid, send error.
        /// 3) had UUID, want new UUID (account switch  in middle of log data) - change UIID and return it
        /// 4) had UUID, want old UUID (changed UUID since last, but flipped back) - change UIID and return it
        /// 5) no option handles :had UIID, want UUID (first entry if empty is the way this sequence would end up.
        /// 6) no option handles :had UIID, want UIID (would fail the same way a log entry as UIIDs always 0)
        /// 7) no option handles :had UIID, want new/old UUIS (undefined, probably not valid,would end up invalid)
        /// 8) no option handles :had NA UUID, want first valid UIID (also invalid, and would loop forever with null lastUUIDInLog
        /// 9) no option handles :had NA UUID, want another bad or transaltable UUID (we are sunk, lastUIID would not be settable until a valid uuid was seen.
        /// </summary>
        /// <param name="lastUUIDInLog"></param>
        /// <param name="lastUIID"></param>
        /// <param name="uuidFoundInLog"></param>
        /// <returns></returns>

        private int getUIIDFromLogLine(out String newUUIDInLog, String lastUUIDInLog, int lastUIID, String uuidFoundInLog)
        {         
            // A field that parses as an integer is taken as the user id directly with no lookup. A
            // repeat of the previous uuid reuses lastUIID, so the database is hit only when the
            // uuid changes.
            int returnValue = lastUIID;            
            if (lastUUIDInLog != uuidFoundInLog && !Int32.TryParse(uuidFoundInLog, out returnValue))
            {// new uuid in log had not been seen before (so UUID will not be an integer) AND the UIID for lastUUIDInLog had been saved.
                // when a new, but unknown userID is seen in the log file, go fetch the new UIID (or create the account entry).
                try
                {
                    UserIdentityViewModel uiViewModelForUUIDInLog = new UserIdentityViewModel(uuidFoundInLog, connectionString);
                    UserIdentity userFromDbForUUID = uiViewModelForUUIDInLog.DoQueryToSetEstablishedUserIdentity(uuidFoundInLog);
                    // A negative id means the placeholder came back because the lookup or insert
                    // failed. Throwing here stops the upload rather than logging under an unknown
                    // user.
                    if (uiViewModelForUUIDInLog.GetUserIdentityID() >= 0)
                    {
                        returnValue = uiViewModelForUUIDInLog.GetUserIdentityID();
                    }
                    else
                    {
                        throw new InvalidOperationException("UIID found in database during aggregate loading was invalid or not found");
                    }
                }
                catch (Exception lookupError)
                {
                    throw lookupError;
                }
                finally
                {
                    // The out value must be assigned on the exception path as well, because C#
                    // needs it set before the method exits.
                    newUUIDInLog = uuidFoundInLog;    // save uuid for next line read; always save the uuid because line is ok as processed, now, even if exception above.
                }
            }
            newUUIDInLog = uuidFoundInLog;    // save uuid for next line read;
            return returnValue;
        }


        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// By convention, this method should not be called until closing time, as it invalidates the uploader and therefore many other operations fail.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Saves the resume point when disposed midway through a file, so an interrupted
                // upload restarts from the last committed block.
                if (fileBuffer != null && committedLineNumber < fileBuffer.Count())
                {
                    RecoveryBlock.SaveRecoveryLocation(committedLineNumber);
                }
                _disposed = true;
            }
        }

        #endregion IDispose Support

    }
}
