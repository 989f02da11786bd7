using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;

namespace Blaze.Examples.Host
{
    /// <summary>
    /// Does Visual Studio's part and no more: it sites the package, lets it initialize, then relays
    /// the host actions typed on standard input, one a line, until "quit".
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Shown as the main window's text and printed again whenever a line starts with an unknown
        /// verb.
        /// </summary>
        private const string Usage =
@"menu <id>                       invoke a package menu command (0x100 start, 0x101 tool window, 0x102 stop)
options <page>                  open an options page (General, Team Management, Jenkins Configuration)
apply | cancel                  close the open options page with OK or Cancel
command <name>                  run an IDE command, e.g. command Edit.Paste
build                           build the solution (build begin and done)
debug run|break|design          the debugger enters a mode
window <caption>                activate a tool window, e.g. window Solution Explorer
open <path> | close <path>      open and activate a document, or close it
caret <path> <new> <old>        move the caret in an open document
scroll <path> <first line>      scroll an open document
solution <path>                 open a solution
test <name> [fail]              run a test case
quit";

        /// <summary>
        /// Menu ids given to the menu verb, and the start and stop visibility checks, are all
        /// looked up within this command set.
        /// </summary>
        private static readonly Guid PackageCommandSet = new Guid("c3334371-fc73-4a29-95c7-1df3a6f9f1a3");

        /// <summary>
        /// Shared state, created in Start and afterwards touched only on the window's thread,
        /// because every command arrives through mainWindow.Invoke.
        /// </summary>
        private static VisualStudio.StandIn.Host host;
        private static Form mainWindow;
        private static Form optionsWindow;
        private static DialogPage optionsPage;

        [STAThread]
        public static void Main()
        {
            mainWindow = new Form { Text = "Blaze - Microsoft Visual Studio", Width = 640, Height = 400 };
            mainWindow.Controls.Add(new Label { Dock = DockStyle.Fill, Text = Usage });
            // Start waits for Load so the window handle exists before the reader thread calls
            // mainWindow.Invoke, which needs a created handle.
            mainWindow.Load += (s, e) => Start();
            Application.Run(mainWindow);
        }

        private static void Start()
        {
            host = new VisualStudio.StandIn.Host();
            host.GlobalCommandInvoked += OnGlobalCommand;
            // The IDE's commands: those of the package's inventory are enough here.
            string inventory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration", "CommandGUIDs.xml");
            // Rows whose ID is 0 are skipped; the XElement casts throw when a row lacks an ID, and
            // that exception is not caught here.
            foreach (XElement row in XDocument.Load(inventory).Descendants("ItemRow").Where(r => (int)r.Element("ID") != 0))
            {
                host.AddCommand((string)row.Element("Name"), (string)row.Element("Guid"), (int)row.Element("ID"));
            }
            host.LoadDataCollectors(Assembly.Load("InterceptorModel"));
            // Only the package load is guarded, so a failed initialize still starts the reader and
            // commands can be sent to whatever did load.
            try
            {
                host.LoadPackage(new DRAVEVIO.MainApp.MainAppPackage());
                Console.WriteLine("package initialized");
            }
            catch (Exception e)
            {
                // Visual Studio goes on when a tool window cannot be created; so does the host.
                Console.WriteLine("package initialize stopped: " + e.GetBaseException().Message);
            }
            // A background thread does not keep the process alive after the window closes, and its
            // blocking ReadLine never stalls the window's message loop.
            new System.Threading.Thread(ReadCommands) { IsBackground = true }.Start();
        }

        private static void ReadCommands()
        {
            string line;
            // Stops on end of input, where ReadLine returns null, or on quit with any surrounding
            // spaces; blank lines are passed over.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    string command = line.Trim();
                    // Invoke waits for Run to finish, so commands run one at a time in input order
                    // and the next line is read only afterwards.
                    mainWindow.Invoke((Action)(() => Run(command)));
                }
            }
            // Visual Studio runs File.Exit when it closes, which writes the events still held.
            mainWindow.Invoke((Action)(() => { Run("command File.Exit"); Application.Exit(); }));
        }

        private static void Run(string line)
        {
            // Splits at the first space only, so "window Solution Explorer" gives the verb
            // "window" and the argument "Solution Explorer"; verbs are matched case-sensitively.
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "menu":
                        // "0x102" is read as hex and gives 258, while "258" is parsed as decimal
                        // to the same id; anything else throws and is reported below.
                        int id = rest.StartsWith("0x") ? Convert.ToInt32(rest, 16) : int.Parse(rest);
                        Console.WriteLine(host.InvokeMenuCommand(PackageCommandSet, id) ? "menu command invoked" : "no such menu command");
                        // After each menu command, the visibility of the start and stop commands
                        // is printed so their state change can be seen.
                        Console.WriteLine("start visible: " + host.FindMenuCommand(PackageCommandSet, 0x100).Visible + ", stop visible: " + host.FindMenuCommand(PackageCommandSet, 0x102).Visible);
                        break;
                    case "options":
                        OpenOptions(host.GetOptionsPage(rest));
                        break;
                    case "apply":
                    case "cancel":
                        CloseOptions(words[0] == "apply");
                        break;
                    case "command":
                        host.ExecuteCommand(rest, "");
                        Console.WriteLine("ran " + rest);
                        break;
                    case "build":
                        host.RaiseBuild(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
                        Console.WriteLine("built the solution");
                        break;
                    case "debug":
                        // Any argument other than run or break, including none, puts the debugger
                        // in design mode, though the printed line echoes the argument as typed.
                        if (rest == "run") host.EnterRunMode(dbgEventReason.dbgEventReasonGo);
                        else if (rest == "break") host.EnterBreakMode(dbgEventReason.dbgEventReasonBreakpoint);
                        else host.EnterDesignMode(dbgEventReason.dbgEventReasonStopDebugging);
                        Console.WriteLine("debugger in " + rest + " mode");
                        break;
                    case "window":
                        host.ActivateToolWindow(rest);
                        Console.WriteLine("activated " + rest);
                        break;
                    case "open":
                        host.ActivateDocument(rest);
                        Console.WriteLine("activated " + rest);
                        break;
                    case "close":
                        host.CloseDocument(rest);
                        Console.WriteLine("closed " + rest);
                        break;
                    case "caret":
                        // Needs exactly the path and two numbers separated by single spaces; a
                        // path containing spaces shifts the fields and the parse or index fails.
                        string[] caret = rest.Split(' ');
                        host.MoveCaret(caret[0], int.Parse(caret[1]), int.Parse(caret[2]));
                        Console.WriteLine("caret moved");
                        break;
                    case "scroll":
                        string[] scroll = rest.Split(' ');
                        // Only the path and first line come from input; the other two arguments
                        // are always 40 and 1000.
                        host.Scroll(scroll[0], int.Parse(scroll[1]), 40, 1000);
                        Console.WriteLine("scrolled");
                        break;
                    case "solution":
                        // A relative path is resolved against the process's current directory
                        // before the host sees it.
                        host.OpenSolution(Path.GetFullPath(rest));
                        Console.WriteLine("opened " + rest);
                        break;
                    case "test":
                        string[] test = rest.Split(' ');
                        // The test passes unless the second word is exactly fail: "test Foo" sends
                        // (Foo, true), "test Foo fail" sends (Foo, false).
                        host.RunTests(new[] { new KeyValuePair<string, bool>(test[0], test.Length < 2 || test[1] != "fail") });
                        Console.WriteLine("ran test " + test[0]);
                        break;
                    default:
                        Console.WriteLine(Usage);
                        break;
                }
            }
            catch (Exception e)
            {
                // Every failure is reported with its innermost message and the reader goes on with
                // the next line.
                Console.WriteLine(words[0] + " failed: " + e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// The show-options command (GlobalInvoke) opens the page whose GUID is its argument.
        /// </summary>
        private static void OnGlobalCommand(CommandID command, object arg)
        {
            // Only this one command is handled; any other global command raised by the package is
            // ignored.
            if (command.Guid == VSConstants.GUID_VSStandardCommandSet97 && command.ID == 0x108)
            {
                // The argument is read as a GUID string and matched against the option pages the
                // package type declares; a non-GUID argument throws, and an unmatched GUID opens
                // nothing.
                var registration = host.Package.GetType().GetCustomAttributes(typeof(ProvideOptionPageAttribute), true)
                    .Cast<ProvideOptionPageAttribute>().FirstOrDefault(a => a.PageType.GUID == new Guid((string)arg));
                if (registration != null)
                {
                    OpenOptions(host.GetOptionsPage(registration.PageName));
                }
            }
        }

        private static void OpenOptions(DialogPage page)
        {
            if (page == null)
            {
                Console.WriteLine("no such options page");
                return;
            }
            // Any page already open is closed as cancelled first, which also prints "options
            // cancelled".
            CloseOptions(false);
            optionsPage = page;
            Control pageWindow = host.GetOptionsPageWindow(page);
            // Owned by the main window, so it stays above it and is closed along with it.
            optionsWindow = new Form { Text = "Options - " + page.GetType().Name, Width = 480, Height = 540, Owner = mainWindow };
            pageWindow.Dock = DockStyle.Fill;
            optionsWindow.Controls.Add(pageWindow);
            optionsWindow.Show();
            Console.WriteLine("options page open: " + page.GetType().Name);
        }

        private static void CloseOptions(bool apply)
        {
            if (optionsWindow != null)
            {
                host.CloseOptionsPage(optionsPage, apply);
                // The page's window is detached before Close, so closing the form does not dispose
                // it.
                optionsWindow.Controls.Clear();
                optionsWindow.Close();
                // Only the window field is cleared; optionsPage keeps the last page, and a null
                // optionsWindow alone means no page is open.
                optionsWindow = null;
                Console.WriteLine(apply ? "options applied" : "options cancelled");
            }
        }
    }
}
