// Stands in for a Jenkins server, which cannot run here (a Jenkins server commands other machines).
//
// Usage: mono JenkinsStandIn.exe PORT DATAFILE
// Serves http://127.0.0.1:PORT/ until standard input closes or the process is killed.
//
// DATAFILE is a small xml file, read again on every request. Each job lists its builds; a build has
// a number, a start time (ISO 8601, UTC), an optional result (SUCCESS, UNSTABLE, FAILURE, ...; left
// out while it is building), building="true" while it runs, optional test counts (passed, failed,
// skipped; when all three are left out the build has no test report) and any number of culprits:
//
//   <jenkins>
//     <job name="Blaze">
//       <build number="1" time="2024-05-01T12:00:05Z" result="SUCCESS" passed="10" failed="0" skipped="1">
//         <culprit>Alice Smith</culprit>
//       </build>
//       <build number="2" time="2024-05-01T13:30:00Z" building="true" />
//     </job>
//   </jenkins>
//
// Served urls, each with or without the trailing slash:
//   /api/xml/                                the server, listing its jobs
//   /job/NAME/api/xml/                       a job, listing its builds, newest first
//   /job/NAME/NUMBER/api/xml/                a build
//   /job/NAME/NUMBER/testReport/api/xml/     a build's test report
using System;

namespace JenkinsStandIn
{
    /// <summary>
    /// Starts the Jenkins stand-in from the command line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves the data file at the port until standard input closes.
        /// </summary>
        /// <param name="args">The port and the data file.</param>
        /// <returns>0 after a normal stop, 2 on wrong arguments.</returns>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: JenkinsStandIn.exe PORT DATAFILE");
                return 2;
            }

            using (Server server = new Server(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Jenkins stand-in listening on " + server.BaseUrl + " serving " + args[1]);
                Console.Out.Flush();

                // Reading to the end blocks until standard input is closed.
                Console.In.ReadToEnd();
            }

            return 0;
        }
    }
}
