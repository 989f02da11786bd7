// Stands in for Visual Studio itself (the host of the package), because Visual Studio cannot run
// here. It does the host's part and no more: it sites a package, keeps its menu commands, tool
// windows and options pages, and raises the IDE events the package listens to.
namespace VisualStudio.StandIn
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.TestTools.Execution;
    using Microsoft.VisualStudio.TextManager.Interop;

    /// <summary>
    /// The running IDE: its automation object and its services.
    /// </summary>
    public class Host : EnvDTE.DTE, EnvDTE80.DTE2, Microsoft.VisualStudio.OLE.Interop.IServiceProvider, System.IServiceProvider, IVsTextManager
    {
        private readonly Solution solution = new Solution();
        private readonly Commands commands = new Commands();
        private readonly Events events = new Events();
        private readonly OleMenuCommandService menuCommands;
        private readonly List<DataCollectionEvents> testRuns = new List<DataCollectionEvents>();
        private Window activeWindow;

        public Host()
        {
            menuCommands = new OleMenuCommandService(new ServiceContainer(), OnGlobalInvoke);
            ServiceProvider.GlobalProvider = new ServiceProvider(this);
        }

        /// <summary>
        /// Raised when a package hands a command to the shell (OleMenuCommandService.GlobalInvoke).
        /// </summary>
        public event Action<CommandID, object> GlobalCommandInvoked;

        public Package Package { get; private set; }

        /// <summary>
        /// The documents open in editors, by full path.
        /// </summary>
        internal Dictionary<string, TextView> OpenDocuments { get; } = new Dictionary<string, TextView>();

        #region DTE
        public string Version { get { return "12.0"; } }
        public string Edition { get { return "Stand-in"; } }
        public Solution Solution { get { return solution; } }
        public Window ActiveWindow { get { return activeWindow; } }
        public Document ActiveDocument { get { return activeWindow == null ? null : activeWindow.Document; } }
        public Commands Commands { get { return commands; } }
        public Events Events { get { return events; } }

        /// <summary>
        /// Runs a named command, as Visual Studio does; an unknown name fails as in Visual Studio.
        /// </summary>
        public void ExecuteCommand(string CommandName, string CommandArgs = "")
        {
            Command command = commands.Items.FirstOrDefault(c => c.Name == CommandName);
            if (command == null)
            {
                throw new COMException("Command \"" + CommandName + "\" is not available.");
            }
            RaiseCommand(command.Guid, command.ID);
        }
        #endregion

        #region Services
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(EnvDTE.DTE) || serviceType == typeof(EnvDTE80.DTE2) || serviceType == typeof(SVsTextManager))
            {
                return this;
            }
            if (serviceType == typeof(IMenuCommandService))
            {
                return menuCommands;
            }
            return null;
        }
        #endregion

        #region Package
        /// <summary>
        /// Sites the package and lets it initialize.
        /// </summary>
        public void LoadPackage(Package package)
        {
            Package = package;
            package.SetSite(this);
        }

        /// <summary>
        /// Invokes a package's menu command; false when the package added no such command.
        /// </summary>
        public bool InvokeMenuCommand(Guid commandSet, int id)
        {
            MenuCommand command = menuCommands.FindCommand(new CommandID(commandSet, id));
            if (command == null)
            {
                return false;
            }
            command.Invoke();
            return true;
        }

        public MenuCommand FindMenuCommand(Guid commandSet, int id)
        {
            return menuCommands.FindCommand(new CommandID(commandSet, id));
        }

        /// <summary>
        /// The package's options page registered under the given page name (ProvideOptionPage).
        /// </summary>
        public DialogPage GetOptionsPage(string pageName)
        {
            ProvideOptionPageAttribute registration = Package.GetType().GetCustomAttributes(typeof(ProvideOptionPageAttribute), true)
                .Cast<ProvideOptionPageAttribute>().FirstOrDefault(a => a.PageName == pageName);
            return registration == null ? null : Package.GetDialogPageForHost(registration.PageType);
        }

        /// <summary>
        /// The page's window, as the options dialog shows it.
        /// </summary>
        public Control GetOptionsPageWindow(DialogPage page)
        {
            return page.HostWindow as Control;
        }

        /// <summary>
        /// Closes the options dialog with OK (apply) or Cancel.
        /// </summary>
        public void CloseOptionsPage(DialogPage page, bool apply)
        {
            page.Close(apply);
        }

        private bool OnGlobalInvoke(CommandID commandID, object arg)
        {
            GlobalCommandInvoked?.Invoke(commandID, arg);
            return true;
        }
        #endregion

        #region IDE events
        /// <summary>
        /// Makes a command known to the IDE (Commands, ExecuteCommand).
        /// </summary>
        public void AddCommand(string name, string guid, int id)
        {
            commands.Items.Add(new Command(name, guid, id));
        }

        /// <summary>
        /// The user runs a command.
        /// </summary>
        public void RaiseCommand(string guid, int id)
        {
            events.RaiseCommand(guid, id);
        }

        public void RaiseBuild(vsBuildScope scope, vsBuildAction action)
        {
            events.BuildEvents.RaiseBuildBegin(scope, action);
            events.BuildEvents.RaiseBuildDone(scope, action);
        }

        public void EnterRunMode(dbgEventReason reason)
        {
            events.DebuggerEvents.RaiseRunMode(reason);
        }

        public void EnterBreakMode(dbgEventReason reason)
        {
            events.DebuggerEvents.RaiseBreakMode(reason);
        }

        public void EnterDesignMode(dbgEventReason reason)
        {
            events.DebuggerEvents.RaiseDesignMode(reason);
        }

        public void OpenSolution(string fullName)
        {
            solution.FullName = fullName;
            events.SolutionEvents.RaiseOpened();
        }

        /// <summary>
        /// Activates a tool window by its caption.
        /// </summary>
        public void ActivateToolWindow(string caption)
        {
            Activate(new Window(caption, null));
        }

        /// <summary>
        /// Opens a document in an editor (if it is not open yet) and activates its window.
        /// </summary>
        public void ActivateDocument(string fullName)
        {
            fullName = Path.GetFullPath(fullName);
            if (!OpenDocuments.ContainsKey(fullName))
            {
                OpenDocuments[fullName] = new TextView(new Window(Path.GetFileName(fullName), new Document(fullName)));
            }
            Activate(OpenDocuments[fullName].Window);
        }

        public void CloseDocument(string fullName)
        {
            TextView view;
            if (OpenDocuments.TryGetValue(Path.GetFullPath(fullName), out view))
            {
                events.AllWindowEvents.RaiseClosing(view.Window);
                OpenDocuments.Remove(Path.GetFullPath(fullName));
                if (activeWindow == view.Window)
                {
                    activeWindow = null;
                }
            }
        }

        /// <summary>
        /// Moves the caret in an open document's editor.
        /// </summary>
        public void MoveCaret(string fullName, int newLine, int oldLine)
        {
            OpenDocuments[Path.GetFullPath(fullName)].RaiseCaret(newLine, oldLine);
        }

        /// <summary>
        /// Scrolls an open document's editor vertically.
        /// </summary>
        public void Scroll(string fullName, int firstVisibleLine, int visibleLines, int lineCount)
        {
            OpenDocuments[Path.GetFullPath(fullName)].RaiseScroll(firstVisibleLine, visibleLines, lineCount);
        }

        private void Activate(Window window)
        {
            Window lostFocus = activeWindow;
            activeWindow = window;
            events.AllWindowEvents.RaiseActivated(window, lostFocus);
        }
        #endregion

        #region Test runner
        /// <summary>
        /// Creates and initializes the data collectors an assembly holds, as the test runner does.
        /// </summary>
        public void LoadDataCollectors(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => typeof(DataCollector).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var collector = (DataCollector)Activator.CreateInstance(type, true);
                var runEvents = new DataCollectionEvents();
                collector.Initialize(null, runEvents, new DataCollectionSink(), new DataCollectionLogger(), new DataCollectionEnvironmentContext());
                testRuns.Add(runEvents);
            }
        }

        /// <summary>
        /// Runs tests: a session with each test case started, failed when it fails, and ended.
        /// </summary>
        public void RunTests(IEnumerable<KeyValuePair<string, bool>> testCasesPassed)
        {
            var context = new DataCollectionContext(new SessionId(Guid.NewGuid()));
            testRuns.ForEach(e => e.RaiseSessionStart(context));
            foreach (KeyValuePair<string, bool> testCase in testCasesPassed)
            {
                testRuns.ForEach(e => e.RaiseTestCase(context, testCase.Key, !testCase.Value));
            }
            testRuns.ForEach(e => e.RaiseSessionEnd(context));
        }
        #endregion
    }

    /// <summary>
    /// An editor: its window frame and text view, with the IVsTextViewEvents connection point.
    /// </summary>
    internal sealed class TextView : IVsTextView, Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame, IConnectionPointContainer, IConnectionPoint
    {
        private readonly Dictionary<uint, IVsTextViewEvents> sinks = new Dictionary<uint, IVsTextViewEvents>();
        private uint nextCookie = 1;

        internal TextView(Window window)
        {
            Window = window;
        }

        internal Window Window { get; private set; }

        public int Show()
        {
            return VSConstants.S_OK;
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = riid == typeof(IVsTextViewEvents).GUID ? this : null;
        }

        public void Advise(object pUnkSink, out uint pdwCookie)
        {
            var sink = pUnkSink as IVsTextViewEvents;
            if (sink == null)
            {
                throw new InvalidCastException("The sink does not implement IVsTextViewEvents.");
            }
            pdwCookie = nextCookie++;
            sinks[pdwCookie] = sink;
        }

        public void Unadvise(uint dwCookie)
        {
            if (!sinks.Remove(dwCookie))
            {
                throw new ArgumentException("No connection for cookie " + dwCookie);
            }
        }

        internal void RaiseCaret(int newLine, int oldLine)
        {
            foreach (IVsTextViewEvents sink in sinks.Values.ToList())
            {
                sink.OnChangeCaretLine(this, newLine, oldLine);
            }
        }

        internal void RaiseScroll(int firstVisibleLine, int visibleLines, int lineCount)
        {
            foreach (IVsTextViewEvents sink in sinks.Values.ToList())
            {
                // Bar 1 is the vertical scroll bar.
                sink.OnChangeScrollInfo(this, 1, 0, lineCount, visibleLines, firstVisibleLine);
            }
        }
    }
}
