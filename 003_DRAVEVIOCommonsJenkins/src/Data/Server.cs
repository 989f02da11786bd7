using System;
using System.Collections.Generic;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Represents a Jenkins server.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Server()
        {
            // Jobs starts empty so services can add to it directly.
            this.Jobs = new List<Job>();
        }

        /// <summary>
        /// Tells if the current object is completely populated with detailed data.
        /// </summary>
        public bool IsFilled { get; set; }

        /// <summary>
        /// The base url for the Jenkins server.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// The list of jobs.
        /// </summary>
        public IList<Job> Jobs { get; protected set; }
    }
}
