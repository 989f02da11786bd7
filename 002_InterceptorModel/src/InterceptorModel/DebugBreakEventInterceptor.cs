/*
 * Records each entry into debugger break mode. RegisterEvent subscribes to OnEnterBreakMode on the
 * DTE debugger events, and the handler logs the reason, refreshes the shared last-activity time
 * that the inactivity timer reads, and raises DebugBreakEvent.
 */
using System;
using EnvDTE80;
using EnvDTE;

namespace InterceptorModel
{
    internal class DebugBreakEventInterceptor : AbstractInterceptor
    {
        public DebugBreakEventInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        public event EventHandler<EventArgs> DebugBreakEvent;

        private EnvDTE.DebuggerEvents debugBreakEvent;

        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null)
            {
                // The DebuggerEvents object is kept in a field so Dispose removes the handler from
                // the same object.
                debugBreakEvent = dteobj.Events.DebuggerEvents;
                debugBreakEvent.OnEnterBreakMode += OnDebugBreakEvent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (debugBreakEvent != null)
            {
                debugBreakEvent.OnEnterBreakMode -= OnDebugBreakEvent;
                debugBreakEvent = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raise the DebugBreakEvent event through interface
        /// </summary>
        private void OnDebugBreakEvent(dbgEventReason eventInfo,
                ref dbgExecutionAction execAction)
        {
            // The reason enum is logged by its member name, for example dbgEventReasonBreakpoint
            // when a breakpoint is hit. execAction is never assigned, so the debugger's next
            // action is unchanged.
            eventRec.ArtifactReference = eventInfo.ToString();
            eventRec.ToLog();
            lastEventTime = DateTime.UtcNow;
            if (DebugBreakEvent != null)
            {
                DebugBreakEvent(this, new EventArgs());
            }
        }
    }
}
