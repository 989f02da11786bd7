using System;
using DRAVEVIO.Commons.Jenkins.Data;

namespace DRAVEVIO.Commons.Jenkins.ServiceContracts
{
    /// <summary>
    /// Basic behaviour of a service that retrieves an object that is expresed in XML.
    /// </summary>
    public interface IXmlService
    {
        /// <summary>
        /// The timeout is measured in milliseconds.
        /// </summary>
        int Timeout { get; }

        /// <summary>
        /// Gets the XmlObject.
        /// </summary>
        /// <param name="url">The url where the Xml is located.</param>
        /// <returns>The XmlObject.</returns>
        XmlObject GetObject(Uri url);
    }
}
