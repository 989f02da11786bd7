using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.ServiceContracts;
using DRAVEVIO.Commons.Jenkins.Extensions;
using DRAVEVIO.Commons.Jenkins.Parsers;

namespace DRAVEVIO.Commons.Jenkins.Services
{
    /// <summary>
    /// BuildService retrieves information about a particular build.
    /// </summary>
    public sealed class BuildService : IBuildService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        public BuildService(IXmlService xmlService)
            : this(xmlService, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        /// <param name="testResultService">The supporting test result service.</param>
        public BuildService(IXmlService xmlService, ITestResultService testResultService)
        {
            this.XmlService = xmlService;
            this.TestResultService = testResultService;
        }

        /// <summary>
        /// The supporting xml service.
        /// </summary>
        public IXmlService XmlService { get; private set; }

        /// <summary>
        /// The supporting test result service.
        /// </summary>
        private ITestResultService TestResultService { get; set; }

        /// <summary>
        /// Retrieves a build from server.
        /// </summary>
        /// <param name="buildDescriptor">The information necessary to retrieve a particular build.</param>
        /// <returns>The build.</returns>
        public Build GetBuild(BuildDescriptor buildDescriptor)
        {
            Build result = null;
            // The descriptor's Url is dereferenced here, so a null Url throws before any request
            // is made.
            XmlObject xmlObject = this.XmlService.GetObject(buildDescriptor.Url.MakeXmlApiUri());

            if (xmlObject.IsValid)
            {
                // Parsing reads the build fields only; the test report is fetched separately
                // below, from a url found in this same document.
                result = BuildParser.Parse(xmlObject.Content);

                if (this.TestResultService != null)
                {
                    // The report descriptor comes from the build document, so a build without test
                    // data gets a TestResult whose IsFilled stays false.
                    result.TestReport = this.TestResultService.GetReport(TestResultDescriptorParser.Parse(xmlObject.Content));
                }
            }
            else
            {
                // When the xml cannot be loaded, the build keeps only what the descriptor already
                // knew.
                result = new Build()
                {
                    Number = buildDescriptor.Number,
                    Url = buildDescriptor.Url,
                };
            }

            // A build counts as filled only when its xml loaded and a test result service was
            // supplied; a report that itself failed does not clear this flag.
            result.IsFilled = xmlObject.IsValid && this.TestResultService != null;

            return result;
        }
    }
}
