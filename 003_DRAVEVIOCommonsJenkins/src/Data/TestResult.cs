namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Represents a test result.
    /// </summary>
    public class TestResult : TestResultDescriptor
    {
        /// <summary>
        /// Tells if the current object is completely populated with detailed data.
        /// </summary>
        public bool IsFilled { get; set; }

        /// <summary>
        /// Number of failed tests.
        /// </summary>
        public int FailedCount { get; set; }

        /// <summary>
        /// Number of passed tests.
        /// </summary>
        public int PassedCount { get; set; }

        /// <summary>
        /// Number of skipped tests.
        /// </summary>
        public int SkippedCount { get; set; }
    }
}
