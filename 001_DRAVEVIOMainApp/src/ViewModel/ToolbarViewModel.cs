using System;
using DRAVEVIO.Commons.Mvvm;
using DRAVEVIO.Commons.Mvvm.Commands;
using System.Windows.Input;
using Microsoft.VisualStudio.Shell;
using MessageBox = System.Windows.MessageBox;

using System.Windows.Forms;
using Blaze.Charts.View;
using blazeDBInterface;
using EnvDTE;
using EnvDTE80;
using Blaze.DependencyInjection;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// View model for the toolbar.
    /// </summary>
    public sealed class ToolbarViewModel : DRAVEVIO.Commons.Mvvm.ViewModel
    {
        /// <summary>
        /// Occurs whenever a command is failed.
        /// </summary>
        public event EventHandler<NotificationMessageEventArgs> CommandFailed;

        /// <summary>
        /// Creates a new instance of the <see cref="ToolbarViewModel"/> class.
        /// </summary>
        public ToolbarViewModel()
        {
            ShowBlazeOptionsCommand = new RelayCommand(ShowBlazeOptions);
            ShowBlazeAnalyticsCommand = new RelayCommand(ShowBlazeAnalytics);
        }

        /// <summary>
        /// Gets the command for displaying Blaze Options.
        /// </summary>
        public ICommand ShowBlazeOptionsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command for displaying Blaze Analytics.
        /// </summary>
        public ICommand ShowBlazeAnalyticsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Displays the Options pane.
        /// </summary>
        private void ShowBlazeOptions()
        {
            // Resolve may return null when the package is not registered, in which case the
            // command does nothing.
            var mainAppPackage = ServiceLocator.Resolve<MainAppPackage>();
            if (mainAppPackage != null)
            {
                mainAppPackage.OpenBlazeOptions();
            }
        }

        /// <summary>
        /// Opens Blaze Analytics For Current Log
        /// </summary>
        private void ShowBlazeAnalytics()
        {
            try
            {
                // The chart window reads the aggregate entry, so it shows points across all
                // collected logs.
                Control blazeChartView = new BlazeChartViewWindow(LogUploadControl.AggregateFileName,Properties.Settings.Default.trainingWebSite);
                blazeChartView.Show();
                blazeChartView.Focus();
                // Open the tool window on VS Screen
                DTE dte = (DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE));
                // Fails with an exception if no such command is registered; that is reported
                // through CommandFailed rather than thrown.
                dte.ExecuteCommand("Tools.BlazeStats", string.Empty);
            }
            catch(SystemException e)
            {
                OnCommandFailed("Open of Blaze Analytics failed: " + e.Message);
            }

        }


        /// <summary>
        /// Invokes the <see cref="CommandFailed"/> event.
        /// </summary>
        /// <param name="notification">The notification.</param>
        private void OnCommandFailed(string notification)
        {
            // Copying the delegate first keeps a handler that unsubscribes on another thread from
            // causing a null call.
            var handle = CommandFailed;
            if (handle != null)
                handle(this, new NotificationMessageEventArgs(notification));
        }
    }

}
