/*
 * Records each entry into debugger run mode. RegisterEvent subscribes to OnEnterRunMode on the DTE
 * debugger events, and the handler logs the reason, refreshes the shared last-activity time that
 * the inactivity timer reads, and raises DebugRunEvent.
 */
using System;
using EnvDTE80;
using EnvDTE;

namespace InterceptorModel
{
    internal class DebugRunEventInterceptor : AbstractInterceptor
    {
        public DebugRunEventInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        public event EventHandler<EventArgs> DebugRunEvent;

        private EnvDTE.DebuggerEvents debugRunEvent;

        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null)
            {
                // The DebuggerEvents object is kept in a field so Dispose removes the handler from
                // the same object.
                debugRunEvent = dteobj.Events.DebuggerEvents;
                debugRunEvent.OnEnterRunMode += OnDebugRunEvent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (debugRunEvent != null)
            {
                debugRunEvent.OnEnterRunMode -= OnDebugRunEvent;
                debugRunEvent = null;
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Raise the DebugRunEvent event through interface
        /// </summary>
        private void OnDebugRunEvent(dbgEventReason eventInfo)
        {
            // The delegate is copied once, so the null check and the call below use the same value
            // even if subscribers change while the entry is written.
            EventHandler<EventArgs> raiseEventDebugRun = DebugRunEvent;
            eventRec.ArtifactReference = eventInfo.ToString();
            eventRec.ToLog();
            lastEventTime = DateTime.UtcNow;
            if (raiseEventDebugRun != null)
            {
                raiseEventDebugRun(this, new EventArgs());
            }
        }
    }
}
