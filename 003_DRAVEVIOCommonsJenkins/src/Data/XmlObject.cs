using System;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Data
{
    /// <summary>
    /// Represents an object that was retrieved usually in an xml format.
    /// </summary>
    public class XmlObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">The Url where the xml is gathered from.</param>
        public XmlObject(Uri url)
        {
            // This form never has content, so callers must check IsValid before reading Content.
            this.IsValid = false;
            this.Url = url;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">The Url where the xml is gathered from.</param>
        /// <param name="xml">The xml to parse.</param>
        public XmlObject(Uri url, string xml)
        {
            this.Content = new XmlDocument();
            // External resources are not resolved while loading.
            this.Content.XmlResolver = null;
            try
            {
                // A malformed body sets IsValid false rather than throwing; Content then holds an
                // unloaded document.
                this.Content.LoadXml(xml);
                this.IsValid = true;
            }
            catch (XmlException)
            {
                this.IsValid = false;
            }

            this.Url = url;
        }

        /// <summary>
        /// Holds the xml content.
        /// </summary>
        public XmlDocument Content { get; protected set; }

        /// <summary>
        /// Tells if the xml could be loaded correctly.
        /// </summary>
        public bool IsValid { get; protected set; }

        /// <summary>
        /// The Url where the xml is gathered from.
        /// </summary>
        public Uri Url { get; protected set; }
    }
}
