using System;

namespace DRAVEVIO.Commons.Jenkins.Extensions
{
    /// <summary>
    /// Provides extension methods for the Uri object.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Makes an Uri to retrieve xml results.
        /// </summary>
        /// <param name="url">The base url to start from.</param>
        /// <returns>The Uri that was made.</returns>
        public static Uri MakeXmlApiUri(this Uri url)
        {
            string urlString = url.AbsoluteUri;

            // Adding the slash first prevents the suffix being appended twice, so an xml api url
            // passes through unchanged.
            if (!urlString.EndsWith("/"))
            {
                urlString += "/";
            }

            if (!urlString.EndsWith("/api/xml/"))
            {
                urlString += "api/xml/";
            }

            return new Uri(urlString);
        }
    }
}
