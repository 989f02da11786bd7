/*
 * Records each build completion. RegisterEvent subscribes to OnBuildDone on the DTE build events,
 * and the handler logs the build scope, refreshes the shared last-activity time that the
 * inactivity timer reads, and raises BuildDoneEvent for any listeners.
 */
using System;
using EnvDTE80;
using EnvDTE;

namespace InterceptorModel
{
    internal class BuildDoneEventInterceptor : AbstractInterceptor
    {
        public BuildDoneEventInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        public event EventHandler<EventArgs> BuildDoneEvent;

        private EnvDTE.BuildEvents buildDoneEvent;

        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null)
            {
                // The BuildEvents object is kept in a field so Dispose can remove the handler from
                // the same object it was added to.
                buildDoneEvent = dteobj.Events.BuildEvents;
                buildDoneEvent.OnBuildDone += OnBuildDoneEvent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (buildDoneEvent != null)
            {
                buildDoneEvent.OnBuildDone -= OnBuildDoneEvent;
                buildDoneEvent = null;
            }
            base.Dispose(disposing);
        }
        
        
        /// <summary>
        /// Raise the build done event through interface
        /// </summary>
        private void OnBuildDoneEvent(vsBuildScope Scope, vsBuildAction Action)
        {
            // The enum member name is logged, so a single-project build gives vsBuildScopeProject.
            eventRec.ArtifactReference = Scope.ToString();
            eventRec.ToLog();
            lastEventTime = DateTime.UtcNow;
            if (BuildDoneEvent != null)
            {
                BuildDoneEvent(this, new EventArgs());
            }
        }
    }
}
