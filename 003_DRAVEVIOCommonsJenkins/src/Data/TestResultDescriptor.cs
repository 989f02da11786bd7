using System;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Describes a test result file.
    /// </summary>
    public class TestResultDescriptor
    {
        /// <summary>
        /// The url where the test result can be found.
        /// </summary>
        public Uri Url { get; set; }
    }
}
