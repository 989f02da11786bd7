using DRAVEVIO.Commons.Jenkins.Data;

namespace DRAVEVIO.Commons.Jenkins.ServiceContracts
{
    /// <summary>
    /// Basic behaviour of a service that retrieves a TestResult data.
    /// </summary>
    public interface ITestResultService
    {
        /// <summary>
        /// Gets the report.
        /// </summary>
        /// <param name="testResultDescriptor">The information to retrieve a test result.</param>
        /// <returns>The report.</returns>
        TestResult GetReport(TestResultDescriptor testResultDescriptor);
    }
}
