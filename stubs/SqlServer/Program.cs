// Stands in for SQL Server, which cannot run here: a small TDS server on 127.0.0.1 that hands every
// statement it receives on to SQLite.
//
// Usage: dotnet SqlServer.dll PORT DATABASEFILE SCHEMAFILE [--parent PID]
// The schema script (T-SQL, batches separated by GO lines) is applied when the database file is new;
// its procedures are read on every start. SQLSERVER_STANDIN_TRACE=1 prints each statement received
// and its translation. Runs until the process is stopped, or until the process PID has ended.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Starts the SQL Server stand-in from the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServer PORT DATABASEFILE SCHEMAFILE [--parent PID]");
                return 2;
            }
            bool trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";
            int parent = Array.IndexOf(args, "--parent");
            if (parent > 0 && parent + 1 < args.Length)
            {
                new Thread(() => WaitForExit(int.Parse(args[parent + 1]))) { IsBackground = true }.Start();
            }
            var engine = new Engine(args[1], args[2], trace);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Ends the stand-in when the process that started it has ended.
        /// </summary>
        private static void WaitForExit(int processId)
        {
            try
            {
                Process.GetProcessById(processId).WaitForExit();
            }
            catch (ArgumentException)
            {
                // It had ended already.
            }
            Environment.Exit(0);
        }
    }
}
