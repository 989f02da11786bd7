using System;
using System.Windows;
using System.ComponentModel.Design;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using DRAVEVIO.MainApp.Options;
using DRAVEVIO.MainApp.View;
using DRAVEVIO.MainApp.ViewModel;
using LogFileControl;
using Blaze.DependencyInjection;
using Blaze.State;
using Microsoft.Win32;

namespace DRAVEVIO.MainApp
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    ///
    /// These attributes tell the pkgdef creation utility what data to put into .pkgdef file.
    /// If you get an error with a ProvideAutoLoad attribute, remove the bin folder and rebuild.
    /// If the build does not work, close Visual Studio, remove the bin and obj folders, and rebuild.
    /// </summary>
    // This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is
    // a package.
    [Microsoft.VisualStudio.Shell.PackageRegistrationAttribute(UseManagedResourcesOnly = true)]
    // This attribute is used to register the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [Microsoft.VisualStudio.Shell.InstalledProductRegistrationAttribute("#110", "#112", "1.0", IconResourceID = 400)]
    // We need menus here
    [Microsoft.VisualStudio.Shell.ProvideMenuResource("Menus.ctmenu", 1)]
    // This attribute registers the information needed for the tool window implementation
    [Microsoft.VisualStudio.Shell.ProvideToolWindow(typeof(BlazeToolWindow), Width = 300, Height = 150, PositionX = 300, PositionY = 300)]
    // A command to automatically load the package - this is required for events to work. Based on the Solution Exists 
    // package loaded via AD7 Engine UI context GUID { f1536ef8-92ec-443c-9ed7-fdadf150da82 }
    [Microsoft.VisualStudio.Shell.ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    // Add our package to the Visual Studio's Options menu
    [Microsoft.VisualStudio.Shell.ProvideOptionPage(typeof(BlazeOptionsPage), "Blaze", "General", 106, 107, true)]
    [Microsoft.VisualStudio.Shell.ProvideOptionPage(typeof(TeamManagementOptionsPage), "Blaze", "Team Management", 106, 207, true)]
    [Microsoft.VisualStudio.Shell.ProvideOptionPage(typeof(JenkinsConfigurationOptionsPage), "Blaze", "Jenkins Configuration", 106, 208, true)]
    [Microsoft.VisualStudio.Shell.ProvideProfile(typeof(BlazeOptionsPage), "Blaze", "General", 106, 107, true, DescriptionResourceID = 108)]
    [Guid(GuidList.guidMainAppPkgString)]
    public sealed class MainAppPackage : Package, IToolWindowFinder
    {
        private MenuCommand _startRecording;
        private MenuCommand _stopRecording;
        private ViewManager _viewManager;
        private DataSourceControl _dataSourceController;

        // Holds dte events
        private EnvDTE.DTEEvents _dteEventsHolder;

        /// <summary> Holds the current application so we can change the settings. Assigned when we start the program</summary>
        private DTE2 _applicationDte2;

        /// <summary> Needed to catch we open projects via the START page (including cloning from TFS) </summary>
        private SolutionEvents _solutionEvents;

        private Blaze.DataSource.Jenkins.JenkinsTeamDataRetrievalControl jenkinsDataSource;

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public MainAppPackage()
        {
        }

        /// <summary>
        /// Opens the Blaze options dialog page
        /// </summary>
        public void OpenBlazeOptions()
        {
            try
            {
                // This GUID is passed to the standard show-options command to pick which options
                // page opens.
                var param = "46915D2A-2025-4B26-A003-00C5C6913C69";
                var showOptCmdId = new CommandID(Microsoft.VisualStudio.VSConstants.GUID_VSStandardCommandSet97, 0x108);
                var menuService = GetService(typeof (IMenuCommandService)) as MenuCommandService;
                // Any failure, including a missing menu service, is swallowed and the dialog
                // simply does not open.
                menuService.GlobalInvoke(showOptCmdId, param);
            }
            catch (Exception)
            {
            }
        }

        public void NoOp()
        {

        }


        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation
        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The error log is configured first so failures in the rest of Initialize have
            // somewhere to go.
            SetupErrorLog();
            ServiceLocator.RegisterInstance<MainAppPackage>(this);
            ServiceLocator.RegisterInstance(new ViewManager(this));
            ServiceLocator.RegisterInstance(new DataSourceControl());
            _viewManager = ServiceLocator.Resolve<ViewManager>();
            // The controller must be resolved before RegisterComponents, which calls into it.
            _dataSourceController = ServiceLocator.Resolve<DataSourceControl>();


            // Add our command handlers for menu (commands must exist in the .vsct file)
            _applicationDte2 = VisualStudioAPIFactory.getDte2();

            AddMenuCommands();

            RegisterComponents();

            _viewManager.ShowBlaze();
        }

        /// <summary>
        /// Immediately sets up the error log. Necessary because otherwise the log is unstarted and the program has nowhere to write errors to.
        /// </summary>
        private void SetupErrorLog()
        {
            Log4NetWrapper logger = new Log4NetWrapper();
            string executingPath = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetCallingAssembly().CodeBase).Path));
            if (executingPath != null) Log4NetWrapper.ConfigureLog4Net(Path.Combine(executingPath, Properties.Settings.Default.logConfigFile));
        }

        /// <summary>
        /// These handlers simply call the methods on the correct datasourcecontroller object.
        /// </summary>
        public void StartRecording(object sender, EventArgs e)
        {
            if (_dataSourceController != null)
            {
                _dataSourceController.Start(this, EventArgs.Empty);
                // Menu visibility swaps only when a controller exists, keeping it in step with the
                // real recording state.
                ToggleMenuCommandVisibility(true);
            }
        }

        public void StopRecording(object sender, EventArgs e)
        {
            if (_dataSourceController != null)
            {
                _dataSourceController.Stop(this, EventArgs.Empty);
                ToggleMenuCommandVisibility(false);
            }
        }

        private void blazeStatsEventHandler(object sender, EventArgs e)
        {
        }



        public void ToggleMenuCommandVisibility(bool isRecording)
        {
            _stopRecording.Visible = isRecording;
            _startRecording.Visible = !isRecording;
        }

        /// <summary>
        /// The visual studio commands that are now displayed in the menu.
        /// </summary>
        private void AddMenuCommands()
        {
            // Add command handlers
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (mcs != null)
            {
                var blazeToolWindowCommandId = new CommandID(GuidList.guidMainAppCmdSet, 0x101);
                var blazeToolWindowMenuCommand = new MenuCommand(_viewManager.ShowToolWindow, blazeToolWindowCommandId);
                mcs.AddCommand(blazeToolWindowMenuCommand);
                // Create event handlers for when the user uses the menu to start/stop recording

                var startRecordingCommandId = new CommandID(GuidList.guidMainAppCmdSet, 0x100);
                _startRecording = new MenuCommand(StartRecording, startRecordingCommandId);
                mcs.AddCommand(_startRecording);

                var stopRecordingCommandId = new CommandID(GuidList.guidMainAppCmdSet, 0x102);
                _stopRecording = new MenuCommand(StopRecording, stopRecordingCommandId);
                mcs.AddCommand(_stopRecording);

                var displayVsStatsCommandId = new CommandID(GuidList.guidMainAppCmdSet, 0x103);
                var displayVsStatsCommand = new MenuCommand(blazeStatsEventHandler, displayVsStatsCommandId);
                mcs.AddCommand(displayVsStatsCommand);
                // The stats command is registered but hidden and its handler does nothing.
                displayVsStatsCommand.Visible = false;
            }
        }

        private void RegisterComponents()
        {
            // Get the options page to give the view model to it
            var options = GetDialogPage(typeof(BlazeOptionsPage)) as BlazeOptionsPage;
            var teamOptions = GetDialogPage(typeof(TeamManagementOptionsPage)) as TeamManagementOptionsPage;
            var jenkinsOptions = GetDialogPage(typeof(JenkinsConfigurationOptionsPage)) as JenkinsConfigurationOptionsPage;

            // Set the options 
            var viewModel = new BlazeViewModel();
            // The same view model instance is shared by all option pages and the data sources, so
            // their views stay in sync.
            options.Model = viewModel;

            teamOptions.Model = viewModel;
            jenkinsOptions.Model = viewModel;

            viewModel.PropertyChanged += options.Model_PropertyChanged;
            viewModel.Contests.CollectionChanged += options.Model_ContestsChanged;
            viewModel.TeamListWithMembershipFlag.CollectionChanged += options.Model_TeamMembershipsChanged;
            viewModel.TeamListWithMembershipFlag.CollectionChanged += teamOptions.Model_TeamMembershipsChanged;
            viewModel.TeamListWithMembershipFlag.CollectionChanged += jenkinsOptions.Model_TeamMembershipsChanged; // Make sure the Jenkins options they can input useful names and select jobs
            viewModel.Initialized += options.Model_Initialized;
            
            ServiceLocator.RegisterInstance<IOptions>(options);

            // Data sources must be set up before Start, since Start iterates the map built here.
            _dataSourceController.SetupDataSources(ref _applicationDte2, viewModel);

            // Start data sources, showing Stop in the menu in place of Start
            StartRecording(this, EventArgs.Empty);
            
            // The view model is initialized after data collection starts and only then registered
            // for resolving.
            viewModel.Initialize();
            // Register the view model once it is initialized
            ServiceLocator.RegisterInstance(viewModel); 
        }

        #endregion

        ToolWindowPane IToolWindowFinder.FindToolWindow(Type type, int id, bool create)
        {
            return base.FindToolWindow(type, id, create);
        }
    }
}
