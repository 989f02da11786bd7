using System;
using System.Collections.Generic;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Represents a build from a Job on a Jenkins server.
    /// </summary>
    public class Build : BuildDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Build()
        {
            // Culprits starts empty, so builds without culprits expose an empty list rather than
            // null.
            this.Culprits = new List<string>();
        }

        /// <summary>
        /// Tells if the current object is completely populated with detailed data.
        /// </summary>
        public bool IsFilled { get; set; }

        /// <summary>
        /// The build creation time.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// The culprits list.
        /// </summary>
        public IList<string> Culprits { get; protected set; }

        /// <summary>
        /// The full display name of the build.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The associated revision if any.
        /// </summary>
        public string Revision { get; set; }

        /// <summary>
        /// Tells if the build is running.
        /// </summary>
        public bool Running { get; set; }

        /// <summary>
        /// The status code for the build.
        /// </summary>
        public BuildStatus Status { get; set; }

        /// <summary>
        /// The test report object if any.
        /// </summary>
        public TestResult TestReport { get; set; }
    }
}
