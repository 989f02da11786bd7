// Stands in for a Jenkins server, which cannot run here (a Jenkins server commands other machines).
// It answers the xml api requests of the Jenkins client from the data file described in Program.cs.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace JenkinsStandIn
{
    /// <summary>
    /// An http server on 127.0.0.1 answering Jenkins xml api requests from a data file.
    /// </summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// The start of Java timestamps.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The listener that receives the requests.
        /// </summary>
        private HttpListener listener;

        /// <summary>
        /// The thread that answers the requests.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">The port to listen at; 0 picks a free one.</param>
        /// <param name="dataFile">The data file holding the jobs and builds.</param>
        public Server(int port, string dataFile)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            this.Port = port;
            this.DataFile = dataFile;
        }

        /// <summary>
        /// The port the server listens at.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The data file holding the jobs and builds.
        /// </summary>
        public string DataFile { get; private set; }

        /// <summary>
        /// The server's own url, ending with a slash.
        /// </summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + this.Port + "/"; }
        }

        /// <summary>
        /// The url of a job, ending with a slash.
        /// </summary>
        /// <param name="jobName">The job name.</param>
        /// <returns>The job url.</returns>
        public string JobUrl(string jobName)
        {
            return this.BaseUrl + "job/" + Uri.EscapeDataString(jobName) + "/";
        }

        /// <summary>
        /// Starts listening and answering requests.
        /// </summary>
        public void Start()
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.BaseUrl);
            this.listener.Start();

            this.thread = new Thread(this.Serve);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            if (this.listener != null)
            {
                this.listener.Close();
                this.thread.Join();
                this.listener = null;
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Answers requests one after the other until the listener is closed.
        /// </summary>
        private void Serve()
        {
            HttpListener current = this.listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    // Closing the listener ends the wait with an exception.
                    return;
                }

                this.Answer(context);
            }
        }

        /// <summary>
        /// Answers one request with xml, or with 404 when nothing is found at its path.
        /// </summary>
        /// <param name="context">The request and its response.</param>
        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                XElement answer = this.Find(context.Request.RawUrl);
                if (answer == null)
                {
                    status = 404;
                    body = "Not found: " + context.Request.RawUrl;
                }
                else
                {
                    body = answer.ToString(SaveOptions.DisableFormatting);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.ToString();
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/xml;charset=UTF-8" : "text/plain;charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Finds the xml document for a request path, reading the data file again.
        /// </summary>
        /// <param name="rawUrl">The requested path, possibly with a query.</param>
        /// <returns>The document, or null when the path names nothing.</returns>
        private XElement Find(string rawUrl)
        {
            string path = rawUrl.Split('?')[0];
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            int count = parts.Length;

            if (count < 2 || parts[count - 2] != "api" || parts[count - 1] != "xml")
            {
                return null;
            }

            XElement data = XDocument.Load(this.DataFile).Root;
            if (count == 2)
            {
                return this.ServerXml(data);
            }

            if (parts[0] != "job" || count > 6)
            {
                return null;
            }

            XElement job = data.Elements("job").FirstOrDefault(j => (string)j.Attribute("name") == parts[1]);
            if (job == null)
            {
                return null;
            }

            if (count == 4)
            {
                return this.JobXml(job);
            }

            XElement build = job.Elements("build").FirstOrDefault(b => (string)b.Attribute("number") == parts[2]);
            if (build == null)
            {
                return null;
            }

            if (count == 5)
            {
                return this.BuildXml(job, build);
            }

            return parts[3] == "testReport" ? TestReportXml(build) : null;
        }

        /// <summary>
        /// The server document: its jobs and its primary view.
        /// </summary>
        /// <param name="data">The data file's root.</param>
        /// <returns>The document.</returns>
        private XElement ServerXml(XElement data)
        {
            return new XElement("hudson",
                data.Elements("job").Select(job => new XElement("job",
                    new XElement("name", (string)job.Attribute("name")),
                    new XElement("url", this.JobUrl((string)job.Attribute("name"))))),
                new XElement("primaryView",
                    new XElement("url", this.BaseUrl)));
        }

        /// <summary>
        /// The job document: its display name, its url and its builds, newest first.
        /// </summary>
        /// <param name="job">The job in the data file.</param>
        /// <returns>The document.</returns>
        private XElement JobXml(XElement job)
        {
            string name = (string)job.Attribute("name");
            return new XElement("freeStyleProject",
                new XElement("displayName", name),
                new XElement("url", this.JobUrl(name)),
                job.Elements("build").OrderByDescending(b => (int)b.Attribute("number")).Select(b => new XElement("build",
                    new XElement("number", (int)b.Attribute("number")),
                    new XElement("url", this.BuildUrl(name, b)))));
        }

        /// <summary>
        /// The build document: test counts (when it has tests), state, result, time, url and culprits.
        /// </summary>
        /// <param name="job">The job in the data file.</param>
        /// <param name="build">The build in the data file.</param>
        /// <returns>The document.</returns>
        private XElement BuildXml(XElement job, XElement build)
        {
            string name = (string)job.Attribute("name");
            int number = (int)build.Attribute("number");
            DateTime time = DateTime.Parse((string)build.Attribute("time"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            string result = (string)build.Attribute("result");

            XElement testAction = null;
            if (HasTests(build))
            {
                testAction = new XElement("action",
                    new XElement("failCount", Count(build, "failed")),
                    new XElement("skipCount", Count(build, "skipped")),
                    new XElement("totalCount", Count(build, "passed") + Count(build, "failed") + Count(build, "skipped")),
                    new XElement("urlName", "testReport"));
            }

            return new XElement("freeStyleBuild",
                testAction,
                new XElement("building", ((bool?)build.Attribute("building") ?? false) ? "true" : "false"),
                new XElement("fullDisplayName", name + " #" + number),
                new XElement("number", number),
                result == null ? null : new XElement("result", result),
                new XElement("timestamp", (time - Epoch).Ticks / TimeSpan.TicksPerMillisecond),
                new XElement("url", this.BuildUrl(name, build)),
                build.Elements("culprit").Select(c => new XElement("culprit",
                    new XElement("fullName", c.Value))));
        }

        /// <summary>
        /// The test report document, or null when the build has no tests.
        /// </summary>
        /// <param name="build">The build in the data file.</param>
        /// <returns>The document.</returns>
        private static XElement TestReportXml(XElement build)
        {
            if (!HasTests(build))
            {
                return null;
            }

            return new XElement("testResult",
                new XElement("failCount", Count(build, "failed")),
                new XElement("passCount", Count(build, "passed")),
                new XElement("skipCount", Count(build, "skipped")));
        }

        /// <summary>
        /// The url of a build, ending with a slash.
        /// </summary>
        /// <param name="jobName">The job name.</param>
        /// <param name="build">The build in the data file.</param>
        /// <returns>The build url.</returns>
        private string BuildUrl(string jobName, XElement build)
        {
            return this.JobUrl(jobName) + (int)build.Attribute("number") + "/";
        }

        /// <summary>
        /// Tells if the build in the data file has any test count.
        /// </summary>
        /// <param name="build">The build in the data file.</param>
        /// <returns>True when it has a test report.</returns>
        private static bool HasTests(XElement build)
        {
            return build.Attribute("passed") != null || build.Attribute("failed") != null || build.Attribute("skipped") != null;
        }

        /// <summary>
        /// A test count of the build in the data file, 0 when left out.
        /// </summary>
        /// <param name="build">The build in the data file.</param>
        /// <param name="attribute">The count's attribute name.</param>
        /// <returns>The count.</returns>
        private static int Count(XElement build, string attribute)
        {
            return (int?)build.Attribute(attribute) ?? 0;
        }
    }
}
