using System;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Describes a build.
    /// </summary>
    public class BuildDescriptor
    {
        /// <summary>
        /// The build number in the Job.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// The Url where the build can be found.
        /// </summary>
        public Uri Url { get; set; }
    }
}
