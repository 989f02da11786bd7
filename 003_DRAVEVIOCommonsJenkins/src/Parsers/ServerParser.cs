using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses a server.
    /// </summary>
    public static class ServerParser
    {
        /// <summary>
        /// Parses the Xml document while looking for a server.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The server</returns>
        public static Server Parse(XmlNode node)
        {
            return new Server()
            {
                Url = node.GetValueOfFirstMatchAsUri(".//primaryView/url")
            };
        }
    }
}
