namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Transports test results over web sockets.
    /// </summary>
    public class TestResults
    {
        /// <summary>
        /// The amount of passing tests.
        /// </summary>
        public int Passed { get; set; }

        /// <summary>
        /// The amount of failing tests.
        /// </summary>
        public int Failed { get; set; }

        /// <summary>
        /// The amount of skipped tests.
        /// </summary>
        public int Skipped { get; set; }
    }
}
