using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Blaze.DependencyInjection;
using DRAVEVIO.MainApp;
using DRAVEVIO.MainApp.ViewModel;
using EventRecordModel;
using LogFileControl;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// Visual Studio's part, through the stand-in: the package sited in the host and initialized,
    /// against this run's SQL Server stand-in, with its own configuration and log folders.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        public HostFixture()
        {
            string configuration = TestFolders.NewFolder();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configuration);
            // Set whether or not a test before this one has read the default log folder.
            BlazeFileLoggerFactory.LogDirectoryPath = Path.Combine(configuration, "blazeLog");
            TestData.WriteClassificationCache();
            Database = new SqlServerFixture();
            // The package reads the connection file shipped beside the assemblies; the tests' copy
            // points at this run's stand-in.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration", "blazeDBConnection.xml"),
                "<connectionStrings><Add name=\"blazeDB\" connectionString=\"" + Database.ConnectionString + "\" providerName=\"System.Data.SqlClient\" /></connectionStrings>");
            // Like Visual Studio, the host runs the package on its UI thread, behind a main window.
            var loaded = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Window = new Form { Text = "Blaze - Microsoft Visual Studio" };
                Window.Load += (sender, e) =>
                {
                    Host = new VisualStudio.StandIn.Host();
                    Host.LoadDataCollectors(typeof(collector.CollectorDataRetrievalControl).Assembly);
                    Package = new MainAppPackage();
                    try
                    {
                        Host.LoadPackage(Package);
                    }
                    catch (Exception error) when (error.GetBaseException() is FileNotFoundException)
                    {
                        // The WPF tool window content cannot be created under Mono; it is shown last.
                        InitializeStopped = error;
                    }
                    loaded.Set();
                };
                Application.Run(Window);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            if (!loaded.Wait(TimeSpan.FromSeconds(120)))
            {
                throw new TimeoutException("The host did not load the package.");
            }
            ViewModel = WaitFor(() => ServiceLocator.Resolve<BlazeViewModel>());
            WaitFor(() => ViewModel.ContentViewModel is UserStatsViewModel);
            WaitFor(() => Collector != null && Collector.DataCollectionIsActive);
        }

        public SqlServerFixture Database { get; private set; }

        public VisualStudio.StandIn.Host Host { get; private set; }

        /// <summary>
        /// The host's main window, on the UI thread.
        /// </summary>
        public Form Window { get; private set; }

        public MainAppPackage Package { get; private set; }

        public Exception InitializeStopped { get; private set; }

        public BlazeViewModel ViewModel { get; private set; }

        /// <summary>
        /// The recorder among the package's data sources.
        /// </summary>
        public collector.CollectorDataRetrievalControl Collector
        {
            get { return DataSourceControl.GetDataServices().OfType<collector.CollectorDataRetrievalControl>().SingleOrDefault(); }
        }

        /// <summary>
        /// Starts a new session log, which writes the events still held to the current one, and
        /// returns the current one's entries.
        /// </summary>
        public List<BlazeFileLogEntry> RotateAndRead()
        {
            string current = BlazeFileLoggerFactory.blazeLogFileName;
            Thread.Sleep(1100);
            Session.CreateNewLogFile(false);
            return File.ReadAllLines(current).Select(line => new BlazeFileLogEntry(line.TrimStart('\uFEFF'))).ToList();
        }

        /// <summary>
        /// Starts the points flow the package runs for a new session log, and waits until it has
        /// folded the finished log into the aggregate and ended: it refreshes the leaderboards last.
        /// </summary>
        public void RunPointsFlow(string finishedLog, Action start)
        {
            var userLeaderboard = ViewModel.NavbarViewModel.Items.Select(i => i.CommandParameter).OfType<UserLeaderboardViewModel>().Single();
            int refreshes = 0;
            PropertyChangedEventHandler counted = (sender, e) =>
            {
                if (e.PropertyName == "Leaderboard" && !File.Exists(finishedLog))
                {
                    Interlocked.Increment(ref refreshes);
                }
            };
            userLeaderboard.PropertyChanged += counted;
            try
            {
                start();
                WaitFor(() => refreshes > 0);
            }
            finally
            {
                userLeaderboard.PropertyChanged -= counted;
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for the package's background work.
        /// </summary>
        public static T WaitFor<T>(Func<T> value)
        {
            for (int i = 0; i < 300; i++)
            {
                T result = value();
                if (!EqualityComparer<T>.Default.Equals(result, default(T)))
                {
                    return result;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("The package did not get there in time.");
        }

        /// <summary>
        /// Runs a host action on the UI thread, as Visual Studio would.
        /// </summary>
        public T OnUi<T>(Func<T> action)
        {
            return (T)Window.Invoke(action);
        }

        public void OnUi(Action action)
        {
            Window.Invoke(action);
        }

        public void Dispose()
        {
            OnUi(() => Application.ExitThread());
            Database.Dispose();
        }
    }

    /// <summary>
    /// The tests that use the package, the host and the session log, one after the other.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
