using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses the information necessary to retrieve a build.
    /// </summary>
    public static class BuildDescriptorParser
    {
        /// <summary>
        /// Parses the Xml document while looking for the information necessary to retrieve a build.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The information necessary to retrieve a build.</returns>
        public static IList<BuildDescriptor> Parse(XmlNode node)
        {
            List<BuildDescriptor> result = new List<BuildDescriptor>();
            // The descendant search also matches build elements nested deeper than direct
            // children.
            XmlNodeList builds = node.SelectNodes(".//build");

            // Each match is cloned so the relative paths below look only inside that build; a
            // missing number becomes 0 and a malformed url null.
            result.AddRange(builds.Cast<XmlNode>().Select(match => match.CloneNode(true)).Select(match => new BuildDescriptor
            {
                Number = match.GetValueOfFirstMatchAsInteger("number"),
                Url = match.GetValueOfFirstMatchAsUri("url")
            }));

            return result;
        }
    }
}
