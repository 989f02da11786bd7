namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Transports build data over web sockets.
    /// </summary>
    public class BuildEventData
    {
        /// <summary>
        /// The status of the build.
        /// </summary>
        public BuildStatus status { get; set; }

        /// <summary>
        /// The status of the test report (if any).
        /// </summary>
        public TestResults tests { get; set; }
    }
}
