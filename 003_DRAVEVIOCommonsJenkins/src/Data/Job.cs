using System.Collections.Generic;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Represents a job on a Jenkins server.
    /// </summary>
    public class Job : JobDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Job()
        {
            // Builds starts empty so services can add to it without a null check; the setter is
            // restricted to derived types.
            this.Builds = new List<Build>();
        }

        /// <summary>
        /// Tells if the current object is completely populated with detailed data.
        /// </summary>
        public bool IsFilled { get; set; }

        /// <summary>
        /// The list of builds.
        /// </summary>
        public IList<Build> Builds { get; protected set; }
    }
}
