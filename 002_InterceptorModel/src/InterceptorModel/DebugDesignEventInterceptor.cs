/*
 * Records each return of the debugger to design mode. RegisterEvent subscribes to
 * OnEnterDesignMode on the DTE debugger events, and the handler logs the reason, refreshes the
 * shared last-activity time that the inactivity timer reads, and raises DebugDesignEvent.
 */
using System;
using EnvDTE80;
using EnvDTE;

namespace InterceptorModel
{
    internal class DebugDesignEventInterceptor : AbstractInterceptor
    {
        public DebugDesignEventInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        public event EventHandler<EventArgs> DebugDesignEvent;

        private EnvDTE.DebuggerEvents debugDesignModeEvent;

        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null)
            {
                // The DebuggerEvents object is kept in a field so Dispose removes the handler from
                // the same object.
                debugDesignModeEvent = dteobj.Events.DebuggerEvents;
                debugDesignModeEvent.OnEnterDesignMode += OnDebugDesignEvent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (debugDesignModeEvent != null)
            {
                debugDesignModeEvent.OnEnterDesignMode -= OnDebugDesignEvent;
                debugDesignModeEvent = null;
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Raise the DebugDesignEvent event through interface
        /// </summary>
        private void OnDebugDesignEvent(dbgEventReason eventInfo)
        {
            // The reason enum is logged by its member name, for example
            // dbgEventReasonStopDebugging when the user ends the debug session.
            eventRec.ArtifactReference = eventInfo.ToString();
            eventRec.ToLog();
            lastEventTime = DateTime.UtcNow;
            if (DebugDesignEvent != null)
            {
                DebugDesignEvent(this, new EventArgs());
            }
        }
    }
}
