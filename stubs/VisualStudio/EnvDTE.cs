// Stands in for Visual Studio's automation API (EnvDTE, EnvDTE80), because Visual Studio cannot run
// here. Only the members the project calls are declared, with the real API's names; the host
// (VisualStudio.StandIn.Host) raises the events.
namespace EnvDTE
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The automation object of the IDE.
    /// </summary>
    public interface _DTE
    {
        string Version { get; }
        string Edition { get; }
        Solution Solution { get; }
        Window ActiveWindow { get; }
        Document ActiveDocument { get; }
        Commands Commands { get; }
        Events Events { get; }
        void ExecuteCommand(string CommandName, string CommandArgs = "");
    }

    public interface DTE : _DTE
    {
    }

    public class Solution
    {
        /// <summary>
        /// The full path of the open solution file; empty when none is open.
        /// </summary>
        public string FullName { get; internal set; } = "";
    }

    public class Document
    {
        internal Document(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }
    }

    public class Window
    {
        internal Window(string caption, Document document)
        {
            Caption = caption;
            Document = document;
        }

        public string Caption { get; private set; }

        /// <summary>
        /// The document shown in the window; null for a tool window.
        /// </summary>
        public Document Document { get; private set; }
    }

    public class Command
    {
        internal Command(string name, string guid, int id)
        {
            Name = name;
            Guid = guid;
            ID = id;
        }

        public string Name { get; private set; }
        public string Guid { get; private set; }
        public int ID { get; private set; }
    }

    public class Commands : IEnumerable
    {
        internal readonly List<Command> Items = new List<Command>();

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public enum vsBuildScope
    {
        vsBuildScopeSolution = 1,
        vsBuildScopeProject = 3
    }

    public enum vsBuildAction
    {
        vsBuildActionBuild = 1,
        vsBuildActionClean = 3
    }

    public enum dbgEventReason
    {
        dbgEventReasonGo = 2,
        dbgEventReasonStopDebugging = 7,
        dbgEventReasonBreakpoint = 9
    }

    public enum dbgExecutionAction
    {
        dbgExecutionActionDefault = 1
    }

    public delegate void _dispCommandEvents_AfterExecuteEventHandler(string Guid, int ID, object CustomIn, object CustomOut);
    public delegate void _dispBuildEvents_OnBuildBeginEventHandler(vsBuildScope Scope, vsBuildAction Action);
    public delegate void _dispBuildEvents_OnBuildDoneEventHandler(vsBuildScope Scope, vsBuildAction Action);
    public delegate void _dispDebuggerEvents_OnEnterRunModeEventHandler(dbgEventReason Reason);
    public delegate void _dispDebuggerEvents_OnEnterBreakModeEventHandler(dbgEventReason Reason, ref dbgExecutionAction ExecutionAction);
    public delegate void _dispDebuggerEvents_OnEnterDesignModeEventHandler(dbgEventReason Reason);
    public delegate void _dispWindowEvents_WindowActivatedEventHandler(Window GotFocus, Window LostFocus);
    public delegate void _dispWindowEvents_WindowClosingEventHandler(Window Window);
    public delegate void _dispSolutionEvents_OpenedEventHandler();

    public class CommandEvents
    {
        public event _dispCommandEvents_AfterExecuteEventHandler AfterExecute;

        internal void RaiseAfterExecute(string guid, int id)
        {
            AfterExecute?.Invoke(guid, id, null, null);
        }
    }

    public class BuildEvents
    {
        public event _dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
        public event _dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;

        internal void RaiseBuildBegin(vsBuildScope scope, vsBuildAction action)
        {
            OnBuildBegin?.Invoke(scope, action);
        }

        internal void RaiseBuildDone(vsBuildScope scope, vsBuildAction action)
        {
            OnBuildDone?.Invoke(scope, action);
        }
    }

    public class DebuggerEvents
    {
        public event _dispDebuggerEvents_OnEnterRunModeEventHandler OnEnterRunMode;
        public event _dispDebuggerEvents_OnEnterBreakModeEventHandler OnEnterBreakMode;
        public event _dispDebuggerEvents_OnEnterDesignModeEventHandler OnEnterDesignMode;

        internal void RaiseRunMode(dbgEventReason reason)
        {
            OnEnterRunMode?.Invoke(reason);
        }

        internal void RaiseBreakMode(dbgEventReason reason)
        {
            dbgExecutionAction action = dbgExecutionAction.dbgExecutionActionDefault;
            // A handler may set ExecutionAction, but the value is dropped once the invocation
            // returns. In Visual Studio, that value tells the debugger how to go on from break
            // mode.
            OnEnterBreakMode?.Invoke(reason, ref action);
        }

        internal void RaiseDesignMode(dbgEventReason reason)
        {
            OnEnterDesignMode?.Invoke(reason);
        }
    }

    public class WindowEvents
    {
        public event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;
        public event _dispWindowEvents_WindowClosingEventHandler WindowClosing;

        internal void RaiseActivated(Window gotFocus, Window lostFocus)
        {
            WindowActivated?.Invoke(gotFocus, lostFocus);
        }

        internal void RaiseClosing(Window window)
        {
            WindowClosing?.Invoke(window);
        }
    }

    public class SolutionEvents
    {
        public event _dispSolutionEvents_OpenedEventHandler Opened;

        internal void RaiseOpened()
        {
            Opened?.Invoke();
        }
    }

    /// <summary>
    /// None of the events of Visual Studio's DTEEvents, such as OnStartupComplete or
    /// OnBeginShutdown, are declared in this stub, so nothing can subscribe to them here.
    /// </summary>
    public class DTEEvents
    {
    }

    /// <summary>
    /// The event sources of the IDE. The same source object is given for the same arguments.
    /// </summary>
    public class Events
    {
        private readonly Dictionary<string, CommandEvents> commandEvents = new Dictionary<string, CommandEvents>();

        public BuildEvents BuildEvents { get; } = new BuildEvents();
        public DebuggerEvents DebuggerEvents { get; } = new DebuggerEvents();
        public SolutionEvents SolutionEvents { get; } = new SolutionEvents();
        internal WindowEvents AllWindowEvents { get; } = new WindowEvents();

        /// <summary>
        /// The events of one command, given by its command group GUID and ID.
        /// </summary>
        public CommandEvents get_CommandEvents(string Guid = "{00000000-0000-0000-0000-000000000000}", int ID = 0)
        {
            string key = CommandKey(Guid, ID);
            lock (commandEvents)
            {
                CommandEvents events;
                if (!commandEvents.TryGetValue(key, out events))
                {
                    events = new CommandEvents();
                    commandEvents[key] = events;
                }
                return events;
            }
        }

        /// <summary>
        /// The window events; only the unfiltered source (a null filter) is given here.
        /// </summary>
        public WindowEvents get_WindowEvents(Window WindowFilter = null)
        {
            return AllWindowEvents;
        }

        internal void RaiseCommand(string guid, int id)
        {
            CommandEvents events;
            lock (commandEvents)
            {
                commandEvents.TryGetValue(CommandKey(guid, id), out events);
            }
            events?.RaiseAfterExecute(guid, id);
        }

        private static string CommandKey(string guid, int id)
        {
            return new System.Guid(guid).ToString() + ":" + id;
        }
    }
}

namespace EnvDTE80
{
    /// <summary>
    /// The automation object of the IDE, second version.
    /// </summary>
    public interface DTE2 : EnvDTE._DTE
    {
    }
}
