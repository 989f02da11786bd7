using System;
using System.Text;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Extensions
{
    /// <summary>
    /// Definitions of extension methods for XmlNode.
    /// </summary>
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// Gets an String from the first match of the xpath into the xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="xpath">The xpath to search for.</param>
        /// <returns>The value found in the first match of the xpath into the xml node.</returns>
        public static string GetValueOfFirstMatchAsString(this XmlNode node, string xpath)
        {
            // A missing match yields an empty string rather than null, so callers can parse or
            // compare without checking for null.
            XmlNode firstMatch = node.SelectSingleNode(xpath);

            if(firstMatch == null)
                return string.Empty;

            return firstMatch.InnerText;
        }

        /// <summary>
        /// Gets an String from the last match of the xpath into the xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="xpath">The xpath to search for.</param>
        /// <returns>The value found in the last match of the xpath into the xml node.</returns>
        public static string GetValueOfLastMatchAsString(this XmlNode node, string xpath)
        {
            XmlNodeList nodeList = node.SelectNodes(xpath);

            // An empty match list yields an empty string, mirroring the first-match form.
            return nodeList.Count > 0 ? nodeList.Item(nodeList.Count - 1).InnerText : string.Empty;
        }

        /// <summary>
        /// Gets an Integer from the first match of the xpath into the xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="xpath">The xpath to search for.</param>
        /// <returns>The value found in the first match of the xpath into the xml node.</returns>
        public static int GetValueOfFirstMatchAsInteger(this XmlNode node, string xpath)
        {
            int result = 0;
            // A missing, non-numeric or overflowing value leaves 0, so 0 cannot be told apart from
            // absent.
            Int32.TryParse(node.GetValueOfFirstMatchAsString(xpath), out result);

            return result;
        }

        /// <summary>
        /// Gets a Long from the first match of the xpath into the xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="xpath">The xpath to search for.</param>
        /// <returns>The value found in the first match of the xpath into the xml node.</returns>
        public static long GetValueOfFirstMatchAsLong(this XmlNode node, string xpath)
        {
            long result = 0;
            // The same zero fallback holds for longs.
            Int64.TryParse(node.GetValueOfFirstMatchAsString(xpath), out result);

            return result;
        }

        /// <summary>
        /// Gets a Uri from the first match of the xpath into the xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="xpath">The xpath to search for.</param>
        /// <returns>The value found in the first match of the xpath into the xml node.</returns>
        public static Uri GetValueOfFirstMatchAsUri(this XmlNode node, string xpath)
        {
            string uri = node.GetValueOfFirstMatchAsString(xpath);
            // Relative or malformed values yield null instead of throwing from the Uri
            // constructor.
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                return null;
            }

            return new Uri(uri);
        }

        /// <summary>
        /// Gets a Uri from the matched values of the xpaths into xml node.
        /// Smart enough to combine Url and UrlName.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="xpathBaseUrl">The xpath of the base url to search for.</param>
        /// <param name="xpathRelativeUrl">The xpath of the relative url to search for.</param>
        /// <returns>The value found in the matches of the xpaths into the xml node.</returns>
        public static Uri GetValuesOfFirstMatchesAsUri(this XmlNode node, string xpathBaseUrl, string xpathRelativeUrl)
        {
            Uri result = null;
            string relativeUrl = node.GetValueOfFirstMatchAsString(xpathRelativeUrl);

            // With no relative part, no url is built, even if a base url exists.
            if (!string.Empty.Equals(relativeUrl))
            {
                string baseUrl = node.GetValueOfFirstMatchAsString(xpathBaseUrl);
                StringBuilder urlBuilder = new StringBuilder(baseUrl);

                if (!baseUrl.EndsWith("/"))
                {
                    urlBuilder.Append("/");
                }

                urlBuilder.Append(relativeUrl);

                if (!relativeUrl.EndsWith("/"))
                {
                    urlBuilder.Append("/");
                }

                string url = urlBuilder.ToString();

                // A missing base leaves only the relative part, which fails this check and returns
                // null.
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    result = new Uri(url);
                }
            }

            return result;
        }
    }
}
