using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.ServiceContracts;
using DRAVEVIO.Commons.Jenkins.Extensions;
using DRAVEVIO.Commons.Jenkins.Parsers;

namespace DRAVEVIO.Commons.Jenkins.Services
{
    /// <summary>
    /// TestResultService retrieves information about a test result.
    /// </summary>
    public sealed class TestResultService : ITestResultService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        public TestResultService(IXmlService xmlService)
        {
            this.XmlService = xmlService;
        }

        /// <summary>
        /// The supporting xml service.
        /// </summary>
        public IXmlService XmlService { get; private set; }

        /// <summary>
        /// Retrieves a test result from server.
        /// </summary>
        /// <param name="testResultDescriptor">The information necessary to retrieve a test result.</param>
        /// <returns>The test result.</returns>
        public TestResult GetReport(TestResultDescriptor testResultDescriptor)
        {
            // A default, unfilled result is returned whenever there is no report url or its xml
            // cannot be loaded, so callers never receive null from here.
            TestResult result = new TestResult();

            // The descriptor parser yields a null url when the build shows no test counts, which
            // skips the request entirely.
            if (null != testResultDescriptor.Url)
            {
                XmlObject xmlObject = this.XmlService.GetObject(testResultDescriptor.Url.MakeXmlApiUri());

                if (xmlObject.IsValid)
                {
                    result = TestResultParser.Parse(xmlObject.Content);
                    // Only a successfully loaded report is marked filled; the counts default to
                    // zero when elements are missing.
                    result.IsFilled = true;
                }
            }

            return result;
        }
    }
}
