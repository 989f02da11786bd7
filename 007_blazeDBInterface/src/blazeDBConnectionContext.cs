/*
 * Wraps a BlazeDBDataContext created from a connection string, so callers can hold it in a using
 * block and have it disposed on exit. The context is created in the constructor and lives until
 * Dispose. A separate property tests whether the database can actually be reached.
 */
using System;
using System.Data.SqlClient;

namespace blazeDBInterface
{
    /// <summary>
    /// IDisposable interface to ensure that the database connection gets Disposed.
    /// </summary>
    internal sealed class blazeDBConnectionContext : IDisposable
    {
        internal BlazeDBDataContext blazeDBConnection { get; set; }
        private string blazeDBConnString { get; set; }
        private bool _blazeDBConnectedOK { get; set; }

        /// <summary>
        /// Each read opens and closes the connection to test reachability. A SqlException, or a
        /// context never created, gives false; writes are ignored.
        /// </summary>
        internal bool blazeDBConnectedOK
        {
            get
            {
                if (blazeDBConnection != null)
                {
                    try
                    {

                        blazeDBConnection.Connection.Open();
                        blazeDBConnection.Connection.Close();
                        _blazeDBConnectedOK = true;
                    }
                    catch (System.Data.SqlClient.SqlException)
                    {
                        _blazeDBConnectedOK = false;
                    }
                }
                else
                {
                    _blazeDBConnectedOK = false;
                }
                return _blazeDBConnectedOK;

            }
            set
            {
                
            }
        }

        /// <summary>
        /// Control initialization of the connection string object
        /// </summary>
        /// <param name="connString">The connection string</param>
        internal blazeDBConnectionContext(string connString)
        {
            // With a null string no data context is created, and blazeDBConnectedOK then reports
            // false.
            if (connString != null)
            {
                blazeDBConnString = connString;
                blazeDBConnection = new BlazeDBDataContext(blazeDBConnString);
            }
        }

        /// <summary>
        /// Control disposal of the connection object
        /// </summary>
        public void Dispose()
        {
            // A SqlException thrown while disposing is swallowed, so leaving the using block does
            // not rethrow it.
            try
            {
                if (blazeDBConnection != null)
                {
                    blazeDBConnection.Dispose();
                }
            }
            catch (SqlException)
            {
                ;
            }
        }

        /// <summary>
        /// Exposes log for code in DB layer
        /// </summary>
		private static LogFileControl.Log4NetWrapper DbErrorLog4Net
		{
			// Builds and sets up a new logger named Blaze on every read; the setter discards its
			// value.
			get
			{
				LogFileControl.Log4NetWrapper DBLogger = new LogFileControl.Log4NetWrapper();
                DBLogger.SetupLog(@"Blaze");
                return DBLogger;
			}
            set
            {
                
            }
		}

    }
}
