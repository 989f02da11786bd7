using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.ServiceContracts;
using DRAVEVIO.Commons.Jenkins.Extensions;
using DRAVEVIO.Commons.Jenkins.Parsers;

namespace DRAVEVIO.Commons.Jenkins.Services
{
    /// <summary>
    /// JobService retrieves information about a particular job.
    /// </summary>
    public sealed class JobService : IJobService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        public JobService(IXmlService xmlService)
            : this(xmlService, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        /// <param name="buildService">The supporting build service.</param>
        public JobService(IXmlService xmlService, IBuildService buildService)
        {
            this.XmlService = xmlService;
            this.BuildService = buildService;
        }

        /// <summary>
        /// The supporting xml service.
        /// </summary>
        public IXmlService XmlService { get; private set; }

        /// <summary>
        /// The supporting build service.
        /// </summary>
        private IBuildService BuildService { get; set; }

        /// <summary>
        /// Retrieves a job from server.
        /// </summary>
        /// <param name="jobDescriptor">The information necessary to retrieve a particular job.</param>
        /// <returns>The job.</returns>
        public Job GetJob(JobDescriptor jobDescriptor)
        {
            Job result = null;
            // The descriptor's Url must be non-null; descriptors parsed from a malformed url carry
            // null and throw here.
            XmlObject xmlObject = this.XmlService.GetObject(jobDescriptor.Url.MakeXmlApiUri());

            if (xmlObject.IsValid)
            {
                result = JobParser.Parse(xmlObject.Content);

                // Build descriptors are collected from every nested build element, so the order
                // and count follow the document.
                foreach (BuildDescriptor buildDescriptor in BuildDescriptorParser.Parse(xmlObject.Content))
                {
                    // Without a build service each build is a shell holding only number and url,
                    // which keeps retrieval at job level with one request.
                    if (this.BuildService != null)
                    {
                        // Each build costs at least one further request, and one more for its test
                        // report when the build service has a test result service.
                        result.Builds.Add(this.BuildService.GetBuild(buildDescriptor));
                    }
                    else
                    {
                        result.Builds.Add(new Build()
                        {
                            Number = buildDescriptor.Number,
                            Url = buildDescriptor.Url
                        });
                    }
                }
            }
            else
            {
                // On unreadable xml the job keeps its descriptor data and gets no builds.
                result = new Job()
                {
                    Name = jobDescriptor.Name,
                    Url = jobDescriptor.Url
                };
            }


            // Filled means the job xml loaded and builds were fetched in detail, not merely
            // listed.
            result.IsFilled = xmlObject.IsValid && this.BuildService != null;

            return result;
        }
    }
}
