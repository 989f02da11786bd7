using DRAVEVIO.Commons.Jenkins.Data;

namespace DRAVEVIO.Commons.Jenkins.ServiceContracts
{
    /// <summary>
    /// Basic behaviour of a service that retrieves a Build data.
    /// </summary>
    public interface IBuildService
    {
        /// <summary>
        /// Gets the Build data.
        /// </summary>
        /// <param name="buildDescriptor">The information to retrieve a build.</param>
        /// <returns>The Build data.</returns>
        Build GetBuild(BuildDescriptor buildDescriptor);
    }
}
