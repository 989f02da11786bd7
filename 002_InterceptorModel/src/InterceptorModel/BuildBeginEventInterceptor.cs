/*
 * Records each build start. RegisterEvent subscribes to OnBuildBegin on the DTE build events, and
 * the handler logs the build scope, refreshes the shared last-activity time that the inactivity
 * timer reads, and raises BuildBeginEvent for any listeners.
 */
using System;
using EnvDTE80;
using EnvDTE;

namespace InterceptorModel
{
    internal class BuildBeginEventInterceptor : AbstractInterceptor
    {
        public BuildBeginEventInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        public event EventHandler<EventArgs> BuildBeginEvent;

        private EnvDTE.BuildEvents buildBeginEvent;

        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null)
            {
                // The BuildEvents object is kept in a field so Dispose can remove the handler from
                // the same object it was added to.
                buildBeginEvent = dteobj.Events.BuildEvents;
                buildBeginEvent.OnBuildBegin += OnBuildBeginEvent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (buildBeginEvent != null)
            {
                buildBeginEvent.OnBuildBegin -= OnBuildBeginEvent;
                buildBeginEvent = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raise the BuildBeginEvent event through interface
        /// </summary>
        private void OnBuildBeginEvent(vsBuildScope Scope, vsBuildAction Action)
        {
            // The enum member name is logged, so a solution-wide build gives vsBuildScopeSolution.
            eventRec.ArtifactReference = Scope.ToString();
            eventRec.ToLog();
            lastEventTime = DateTime.UtcNow;
            if (BuildBeginEvent != null)
            {
                BuildBeginEvent(this, new EventArgs());
            }
            
        }
    }
}
