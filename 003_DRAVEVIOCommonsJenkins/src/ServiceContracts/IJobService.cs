using DRAVEVIO.Commons.Jenkins.Data;
namespace DRAVEVIO.Commons.Jenkins.ServiceContracts
{
    /// <summary>
    /// Basic behaviour of a service that retrieves a Job data.
    /// </summary>
    public interface IJobService
    {
        /// <summary>
        /// Gets the Job data.
        /// </summary>
        /// <param name="jobDescriptor">The information to retrieve a job.</param>
        /// <returns>The Job data.</returns>
        Job GetJob(JobDescriptor jobDescriptor);
    }
}
