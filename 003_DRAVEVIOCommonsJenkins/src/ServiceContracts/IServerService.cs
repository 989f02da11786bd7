using System;
using DRAVEVIO.Commons.Jenkins.Data;

namespace DRAVEVIO.Commons.Jenkins.ServiceContracts
{
    /// <summary>
    /// Basic behaviour of a service that retrieves a Server data.
    /// </summary>
    public interface IServerService
    {
        /// <summary>
        /// Gets the Server data.
        /// </summary>
        /// <param name="url">The Url where the Server is.</param>
        /// <returns>The Server data.</returns>
        Server GetServer(Uri url);
    }
}
