namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// The build status.
    /// </summary>
    public enum BuildStatus
    {
        /// <summary>
        /// All tests pass.
        /// </summary>
        SUCCESS = 0,
        /// <summary>
        /// Some tests failed.
        /// </summary>
        UNSTABLE = 1,
        /// <summary>
        /// A compiling problem ocurred.
        /// </summary>
        FAILURE = 2
    }
}
