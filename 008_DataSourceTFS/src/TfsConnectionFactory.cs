/*
 * Keeps one process-wide TFS project-collection connection and team project, guarded by a static
 * lock. ValidateTfsConnectionForUrl builds a connection from a server URL and authenticates it.
 * GetTfsConnectionObjFromLocalFile finds the workspace mapped to a local path, connects to that
 * workspace's server and resolves the team project. Both methods clear the shared state first,
 * then return an integer status where 0 means success. Callers read TfsConnection and
 * TfsTeamProject afterwards.
 */
using System;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using LogFileControl;

namespace DataSourceTFS
{
    public class TfsConnectionFactory
    {
        /// <summary>
        /// Creates the lock before any static method can take it.
        /// </summary>
        static TfsConnectionFactory()
        {
            thisLock = new object();
            _tfsConnection = null;            
        }

        private static TfsTeamProjectCollection _tfsConnection;
        public static TfsTeamProjectCollection TfsConnection
        {
            get { return _tfsConnection; }
        }

        private static TeamProject _teamProject;
        public static TeamProject TfsTeamProject
        {
            get { return _teamProject; }
        }

        /// <summary>
        /// Each read builds and sets up a new wrapper for the "Blaze" log, and the setter ignores
        /// its value.
        /// </summary>
        private static Log4NetWrapper TFSConnectionFactoryLog
        {
            get
            {
                var log = new Log4NetWrapper();
                log.SetupLog("Blaze");
                return log;
            }
            set {}
        }

        private static object thisLock;
        /// <summary>
        /// Returns 0 once authenticated, 1 when no connection object could be built (empty or
        /// malformed URL), 2 on an AccessViolationException and 3 on any other exception. After any
        /// nonzero result TfsConnection is null, and TfsTeamProject is never changed here.
        /// </summary>
        public static int ValidateTfsConnectionForUrl(string server)
        {
            int retStatus = 0;
            lock (thisLock)
            {
                // If building the connection throws, the field stays null rather than holding the
                // previous server's connection.
                _tfsConnection = null;
                _tfsConnection = GetTfsConnectionObjForUrl(server);
                if (_tfsConnection != null)
                {
                    try
                    {
                        // Authentication failures surface here, so a connection object alone does
                        // not prove the server is reachable.
                        _tfsConnection.EnsureAuthenticated();
                    }
                    catch (System.AccessViolationException accessException)
                    {
                        Console.WriteLine("Failed to authenticate to provided server " + server + accessException.Message);
                        _tfsConnection = null;
                        retStatus = 2;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to access provided server " + server + ex.ToString());
                        _tfsConnection = null;
                        retStatus = 3;
                    }
                }
                else
                {
                    Console.WriteLine("Connection not obtained for server provided.");
                    retStatus = 1;
                }
            }
            return retStatus;
        }
        
        /// <summary>
        /// Returns null for a null, empty or non-absolute URL, so both callers treat a bad URL like
        /// a missing connection. Otherwise it returns a collection that is not yet authenticated
        /// and whose credentials provider may prompt the user.
        /// </summary>
        private static TfsTeamProjectCollection GetTfsConnectionObjForUrl(string server)
        {
            if (string.IsNullOrEmpty(server))
            {
                TFSConnectionFactoryLog.Warn("Server URL not specified");
                return null;
            }
            // A malformed URL gives no connection object, as a missing one does.
            Uri tfsUri;
            if (!Uri.TryCreate(server, UriKind.Absolute, out tfsUri))
            {
                return null;
            }
            ICredentialsProvider provider = new UICredentialsProvider();
            return new TfsTeamProjectCollection(tfsUri, provider);                    
        }

        /// <summary>
        /// Checks given local file for mapping to a TFS workspace and obtaines connection and team project
        /// </summary>
        /// <param name="itemPath">file name to check for workspace mapping</param> 
        /// <returns>return code: 0 success, 1 team project not found, 2 no workspace mapping, 3 server unavailable, 4 workspace access failed</returns>
        public static int GetTfsConnectionObjFromLocalFile(string itemPath)
        {            
            int retStatus = 0;
            // The workspace lookup reads only local data and runs outside the lock, which covers
            // only the writes to the shared fields.
            WorkspaceInfo workspaceInfo = Workstation.Current.GetLocalWorkspaceInfo(itemPath);
            lock (thisLock)
            {
                // Both fields are cleared together, so a failed call never leaves a connection
                // paired with a stale project.
                _tfsConnection = null;
                _teamProject = null;
                if (workspaceInfo != null)
                {
                    string url = workspaceInfo.ServerUri.AbsoluteUri;
                    _tfsConnection = GetTfsConnectionObjForUrl(url);
                    if (_tfsConnection != null)
                    {                        
                        try
                        {
                            // A null workspace leaves the project null, and the final check below
                            // turns that into status 1.
                            Workspace workspace = workspaceInfo.GetWorkspace(_tfsConnection);
                            if (workspace != null)
                            {
                                _teamProject = workspace.GetTeamProjectForLocalPath(itemPath);
                            }
                        }
                        catch (TeamFoundationServiceUnavailableException serviceException)
                        {
                            TFSConnectionFactoryLog.Warn(serviceException.ToString());
                            retStatus = 3;
                        }
                        catch (Exception ex)
                        {
                            TFSConnectionFactoryLog.Warn(ex.ToString());
                            retStatus = 4;
                        }
                    }
                    else
                    {
                        // No code is set here, so a failed connection still ends with _teamProject
                        // null and a status of 1.
                        TFSConnectionFactoryLog.Warn("Connection not established for TFS URL" + url);
                    }
                }
                else
                {
                    TFSConnectionFactoryLog.Warn("Workspace mapping info not obtained for solution file, is it mapped to a TFS project?" + itemPath);
                    retStatus = 2;                    
                }
                // Runs last and only when no earlier code was set, so a service outage (3),
                // workspace failure (4) or missing mapping (2) keeps its own code.
                if ((retStatus == 0) && ((_teamProject == null) || (string.IsNullOrEmpty(_teamProject.Name))))
                {
                    TFSConnectionFactoryLog.Warn("Team project was not found");
                    retStatus = 1;
                }
            }            
            // The result is 0 only when the project is non-null and has a non-empty name, so a
            // caller can read TfsTeamProject.Name after a 0 without a null check.
            return retStatus;
        }       
    }
}
