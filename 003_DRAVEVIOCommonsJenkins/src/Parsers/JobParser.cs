using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses a job.
    /// </summary>
    public static class JobParser
    {
        /// <summary>
        /// Parses the Xml document while looking for a job.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The job.</returns>
        public static Job Parse(XmlNode node)
        {
            return new Job()
            {
                Name = node.GetValueOfFirstMatchAsString(".//displayName"),
                Url = node.GetValueOfFirstMatchAsUri(".//url"),
            };
        }
    }
}
