// Stands in for Microsoft.TeamFoundation.Client of the TFS client libraries and for the server it
// connects to, which no registry serves and which cannot run here. See TfsDataFile.cs.
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// Supplies credentials to a connection; the data file needs none, so nothing asks for them.
    /// </summary>
    public interface ICredentialsProvider
    {
    }

    /// <summary>
    /// Would prompt the user for credentials; the data file needs none.
    /// </summary>
    public class UICredentialsProvider : ICredentialsProvider
    {
    }

    /// <summary>
    /// A connection to one team project collection, named by its URI.
    /// </summary>
    public class TfsTeamProjectCollection
    {
        private readonly Uri uri;

        public TfsTeamProjectCollection(Uri uri, ICredentialsProvider credentialsProvider)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Contacts the collection: throws TeamFoundationServiceUnavailableException when the data
        /// file does not list it. Checked on every call, since the file may change.
        /// </summary>
        public void EnsureAuthenticated()
        {
            TfsDataFile.RequireCollection(uri);
        }

        /// <summary>
        /// The WorkItemStore of this collection; null for any other service.
        /// </summary>
        public T GetService<T>()
        {
            if (typeof(T) == typeof(WorkItemStore))
            {
                return (T)(object)new WorkItemStore(uri);
            }
            return default(T);
        }
    }
}
