using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses a test result.
    /// </summary>
    public static class TestResultParser
    {
        /// <summary>
        /// Parses the Xml document while looking for a test result.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The test result.</returns>
        public static TestResult Parse(XmlNode node)
        {
            return new TestResult()
            {
                FailedCount = node.GetValueOfFirstMatchAsInteger("/testResult/failCount"),
                PassedCount = node.GetValueOfFirstMatchAsInteger("/testResult/passCount"),
                SkippedCount = node.GetValueOfFirstMatchAsInteger("/testResult/skipCount")
            };
        }
    }
}
