using System;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Describes a job on a Jenkins server.
    /// </summary>
    public class JobDescriptor
    {
        /// <summary>
        /// The display name of the job.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The url where the job can be found.
        /// </summary>
        public Uri Url { get; set; }
    }
}
