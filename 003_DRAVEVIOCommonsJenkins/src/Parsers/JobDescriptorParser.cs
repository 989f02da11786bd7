using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses the information necessary to retrieve a job.
    /// </summary>
    public static class JobDescriptorParser
    {
        /// <summary>
        /// Parses the Xml document while looking for the information necessary to retrieve a job.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The information necessary to retrieve a job.</returns>
        public static IList<JobDescriptor> Parse(XmlNode node)
        {
            List<JobDescriptor> result = new List<JobDescriptor>();
            // Every descendant job element is matched, including nested ones.
            XmlNodeList jobs = node.SelectNodes(".//job");

            // Each match is cloned so the relative name and url paths stay inside that job; a
            // malformed url becomes null.
            result.AddRange(jobs.Cast<XmlNode>().Select(match => match.CloneNode(true)).Select(match => new JobDescriptor
            {
                Name = match.GetValueOfFirstMatchAsString("name"),
                Url = match.GetValueOfFirstMatchAsUri("url")
            }));

            return result;
        }
    }
}
