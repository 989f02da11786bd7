using System;
using System.IO;
using System.Net;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.ServiceContracts;

namespace DRAVEVIO.Commons.Jenkins.Services
{
    /// <summary>
    /// Retrieves an xml object from a remote service.
    /// </summary>
    public sealed class XmlService : IXmlService
    {
        /// <summary>
        /// The default timeout is 10000 milliseconds, passed to WebRequest.Timeout.
        /// </summary>
        public XmlService() : this(10000) { }

        public XmlService(int timeout)
        {
            this.Timeout = timeout;
        }

        public int Timeout { get; private set; }

        /// <summary>
        /// Retrieves an xml object.
        /// </summary>
        /// <param name="url">The url of the xml object.</param>
        /// <returns>The xml object.</returns>
        public XmlObject GetObject(Uri url)
        {
            XmlObject result = null;

            // Network and http errors from GetResponse propagate to the caller; only unparsable
            // content is turned into an invalid XmlObject.
            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Method = "GET";
            webRequest.Timeout = this.Timeout;

            using (WebResponse webResponse = webRequest.GetResponse())
            using (Stream webResponseStream = webResponse.GetResponseStream())
            using (StreamReader webResponseStreamReader = new StreamReader(webResponseStream))
            {
                // The whole body is read as text and parsed by XmlObject, which marks it invalid
                // rather than throwing on malformed xml.
                result = new XmlObject(url, webResponseStreamReader.ReadToEnd());
            }

            return result;
        }
    }
}
