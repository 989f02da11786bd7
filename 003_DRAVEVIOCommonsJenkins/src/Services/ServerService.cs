using System;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.ServiceContracts;
using DRAVEVIO.Commons.Jenkins.Extensions;
using DRAVEVIO.Commons.Jenkins.Parsers;

namespace DRAVEVIO.Commons.Jenkins.Services
{
    /// <summary>
    /// ServerService retrieves information about a particular server.
    /// </summary>
    public sealed class ServerService : IServerService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        public ServerService(IXmlService xmlService)
            : this(xmlService, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlService">The supporting xml service.</param>
        /// <param name="jobService">The supporting job service.</param>
        public ServerService(IXmlService xmlService, IJobService jobService)
        {
            this.XmlService = xmlService;
            this.JobService = jobService;
        }

        /// <summary>
        /// The supporting xml service.
        /// </summary>
        public IXmlService XmlService { get; private set; }

        /// <summary>
        /// The supporting job service.
        /// </summary>
        private IJobService JobService { get; set; }

        /// <summary>
        /// Retrieves the server.
        /// </summary>
        /// <param name="url">The url from where to get the server.</param>
        /// <returns>The server</returns>
        public Server GetServer(Uri url)
        {
            Server result = null;
            // The url is extended to the xml api form before the request; a null url throws here.
            XmlObject xmlObject = this.XmlService.GetObject(url.MakeXmlApiUri());

            if (xmlObject.IsValid)
            {
                // Only the primary view url is parsed; it replaces the requested url on the
                // result, and is null when absent.
                result = ServerParser.Parse(xmlObject.Content);

                // Every nested job element in the server document becomes one job, in document
                // order.
                foreach (JobDescriptor jobDescriptor in JobDescriptorParser.Parse(xmlObject.Content))
                {
                    // Without a job service, jobs are shells with name and url only, and no
                    // further requests are made.
                    if (this.JobService != null)
                    {
                        result.Jobs.Add(this.JobService.GetJob(jobDescriptor));
                    }
                    else
                    {
                        result.Jobs.Add(new Job()
                        {
                            Name = jobDescriptor.Name,
                            Url = jobDescriptor.Url
                        });
                    }
                }
            }
            else
            {
                // On unreadable xml the server keeps the requested url and no jobs.
                result = new Server()
                {
                    Url = url
                };
            }

            // Filled means the server xml loaded and jobs were fetched through the job service.
            result.IsFilled = xmlObject.IsValid && this.JobService != null;

            return result;
        }
    }
}
