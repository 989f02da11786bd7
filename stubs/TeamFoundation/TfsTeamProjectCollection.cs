// Stands in for Microsoft.TeamFoundation.Client of the TFS client libraries and for the server it
// connects to, which no registry serves and which cannot run here. See TfsDataFile.cs.
using System;
using System.Net;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// Supplies credentials when the current ones fail to authenticate with the server.
    /// </summary>
    public interface ICredentialsProvider
    {
        ICredentials GetCredentials(Uri uri, ICredentials failedCredentials);

        void NotifyCredentialsAuthenticated(Uri uri);
    }

    /// <summary>
    /// Would prompt the user for credentials; the data file needs none, so it hands back the
    /// process's default credentials without a prompt.
    /// </summary>
    public class UICredentialsProvider : ICredentialsProvider
    {
        public ICredentials GetCredentials(Uri uri, ICredentials failedCredentials)
        {
            return CredentialCache.DefaultCredentials;
        }

        public void NotifyCredentialsAuthenticated(Uri uri)
        {
        }
    }

    /// <summary>
    /// A connection to one team project collection, named by its URI.
    /// </summary>
    public class TfsTeamProjectCollection
    {
        private readonly ICredentialsProvider credentialsProvider;

        public TfsTeamProjectCollection(Uri uri, ICredentialsProvider credentialsProvider)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            Uri = uri;
            this.credentialsProvider = credentialsProvider;
        }

        public Uri Uri { get; private set; }

        public bool HasAuthenticated { get; private set; }

        /// <summary>
        /// Contacts the collection: throws TeamFoundationServiceUnavailableException when the data
        /// file does not list it. Checked on every call, since the file may change.
        /// </summary>
        public void EnsureAuthenticated()
        {
            TfsDataFile.RequireCollection(Uri);
            HasAuthenticated = true;
            if (credentialsProvider != null)
            {
                credentialsProvider.NotifyCredentialsAuthenticated(Uri);
            }
        }

        /// <summary>
        /// The WorkItemStore of this collection; null for any other service.
        /// </summary>
        public T GetService<T>()
        {
            if (typeof(T) == typeof(WorkItemStore))
            {
                return (T)(object)new WorkItemStore(this);
            }
            return default(T);
        }
    }
}
