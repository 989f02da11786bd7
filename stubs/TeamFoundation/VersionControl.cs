// Stands in for Microsoft.TeamFoundation.VersionControl.Client of the TFS client libraries, which no
// registry serves and which cannot run here. Workspaces come from the data file (see TfsDataFile.cs).
using System;
using System.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// This machine's cache of workspace mappings.
    /// </summary>
    public sealed class Workstation
    {
        private Workstation()
        {
        }

        public static Workstation Current { get; } = new Workstation();

        /// <summary>
        /// The workspace whose local folder holds the path (the deepest one if several do), or null.
        /// </summary>
        public WorkspaceInfo GetLocalWorkspaceInfo(string localPath)
        {
            var mapping = TfsDataFile.Load().Elements("workspace")
                .Where(w => TfsDataFile.PathContains((string)w.Attribute("localPath"), localPath))
                .OrderByDescending(w => ((string)w.Attribute("localPath")).Length)
                .FirstOrDefault();
            if (mapping == null)
            {
                return null;
            }
            return new WorkspaceInfo(
                (string)mapping.Attribute("localPath"),
                new Uri((string)mapping.Attribute("collection")),
                (string)mapping.Attribute("project"));
        }
    }

    /// <summary>
    /// A cached workspace: its collection and mapped folder.
    /// </summary>
    public sealed class WorkspaceInfo
    {
        private readonly string localPath;
        private readonly string projectName;

        internal WorkspaceInfo(string localPath, Uri serverUri, string projectName)
        {
            this.localPath = localPath;
            ServerUri = serverUri;
            this.projectName = projectName;
        }

        public Uri ServerUri { get; private set; }

        /// <summary>
        /// The workspace on the given collection; contacting it throws
        /// TeamFoundationServiceUnavailableException when unreachable.
        /// </summary>
        public Workspace GetWorkspace(TfsTeamProjectCollection teamProjectCollection)
        {
            teamProjectCollection.EnsureAuthenticated();
            return new Workspace(localPath, projectName);
        }
    }

    /// <summary>
    /// A workspace: one local folder mapped into one team project.
    /// </summary>
    public sealed class Workspace
    {
        private readonly string localPath;
        private readonly string projectName;

        internal Workspace(string localPath, string projectName)
        {
            this.localPath = localPath;
            this.projectName = projectName;
        }

        /// <summary>
        /// The team project the local path is mapped into, or null when this workspace does not map it.
        /// </summary>
        public TeamProject GetTeamProjectForLocalPath(string localPath)
        {
            return TfsDataFile.PathContains(this.localPath, localPath) ? new TeamProject(projectName) : null;
        }
    }

    /// <summary>
    /// A team project, known by its name.
    /// </summary>
    public sealed class TeamProject
    {
        internal TeamProject(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
