using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses the information necessary to retrieve a test result.
    /// </summary>
    public static class TestResultDescriptorParser
    {
        /// <summary>
        /// Parses the Xml document while looking for the information necessary to retrieve a test result.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The information necessary to retrieve a test result.</returns>
        public static TestResultDescriptor Parse(XmlNode node)
        {
            return new TestResultDescriptor()
            {
                Url = node.GetValuesOfFirstMatchesAsUri(".//url", ".//urlName[../failCount or ../skipCount or ../totalCount]")
            };
        }
    }
}
