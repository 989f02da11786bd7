// Stands in for the exceptions of the TFS client libraries, which no registry serves and which
// cannot run here.
using System;

namespace Microsoft.TeamFoundation
{
    /// <summary>
    /// Base of the errors a Team Foundation Server or its client reports.
    /// </summary>
    [Serializable]
    public class TeamFoundationServerException : ApplicationException
    {
        public TeamFoundationServerException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the server or collection cannot be reached: here, a collection URI the data file
    /// does not list.
    /// </summary>
    [Serializable]
    public class TeamFoundationServiceUnavailableException : TeamFoundationServerException
    {
        public TeamFoundationServiceUnavailableException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// Thrown for a WIQL query that cannot be parsed, or that names an unknown field or parameter.
    /// </summary>
    [Serializable]
    public class ValidationException : TeamFoundationServerException
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
