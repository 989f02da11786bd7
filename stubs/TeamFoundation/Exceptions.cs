// Stands in for the exceptions of the TFS client libraries, which no registry serves and which
// cannot run here.
using System;

namespace Microsoft.TeamFoundation
{
    /// <summary>
    /// Thrown when the server or collection cannot be reached: here, a collection URI the data file
    /// does not list.
    /// </summary>
    public class TeamFoundationServiceUnavailableException : Exception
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
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
