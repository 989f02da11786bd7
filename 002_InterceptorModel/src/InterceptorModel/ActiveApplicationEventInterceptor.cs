using System;
using EnvDTE;
using EnvDTE80;
using Blaze.State;
using System.Threading;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using EventRecordModel;

namespace InterceptorModel
{
    /// <summary>
    /// Timer based interceptor that tracks whether Visual Studio is in the foreground and detects inactivity.
    /// </summary>
    public class ActiveApplicationEventInterceptor : AbstractInterceptor
    {
        public ActiveApplicationEventInterceptor(IServiceProvider serviceProvider, EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        private System.Timers.Timer timer;
        /// <summary>
        /// Static, so subscribers hear inactivity from every instance. It is raised with a fresh
        /// object as sender, not the interceptor.
        /// </summary>
        static public EventHandler DetectedVisualStudioInactive;
        protected bool already_recorded_inactivity = false;
        protected bool VisualStudioIsForeground = false;
        protected bool LastTimeVisualStudioIsForeground = false;

        protected static void OnDetectedVisualStudioInactive(EventArgs e)
        {
            // Copy to a local so that a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            EventHandler handler = DetectedVisualStudioInactive;
            if (handler != null)
                handler(new object(), e);
        }

        public override void RegisterEvent()
        {
            if (!this.isDisposed)
            {
                if (timer == null)
                {
                    timer = new System.Timers.Timer();
                    // Interval in milliseconds. It also sets how often the foreground and
                    // inactivity checks run.
                    timer.Interval = 30000;   // 30 seconds.
                }
                if (timer != null)
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
                // Starting to record counts as activity, so the first tick does not report a user
                // who was never idle as inactive.
                lastEventTime = DateTime.UtcNow;
                timer.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer exists only once RegisterEvent has run.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
            isDisposed = true;
        }

        void timer_Elapsed(object sender, EventArgs e)
        {
            // The foreground check runs before the sleep check on every tick.
            CheckForForeground();
            CheckForSleep();
        }

        /// <summary>
        /// Records one inactivity entry once no event has been seen for ten minutes.
        /// </summary>
        private void CheckForSleep()
        {
            if (DateTime.UtcNow - lastEventTime > TimeSpan.FromMinutes(10))
            {
                // The flag allows only one entry per idle stretch. Any event within ten minutes
                // clears it, so the next idle stretch is reported again.
                if (!already_recorded_inactivity)
                {
                    eventRec.ArtifactReference = "Inactivity Time Out";
                    eventRec.ToLog();
                    OnDetectedVisualStudioInactive(EventArgs.Empty);
                    already_recorded_inactivity = true;
                }
            }
            else
            {
                already_recorded_inactivity = false;
            }
        }

        /// <summary>
        /// Checks the foreground window title and records when Visual Studio moves to the background or foreground.
        /// </summary>
        private void CheckForForeground()
        {
            string activeTitle = NativeMethods.GetActiveWindowTitle();
            if (activeTitle != null)
            {
                // A case-sensitive match anywhere in the title. Any other application whose title
                // contains these words also counts as Visual Studio.
                Regex visualStudioPattern = new Regex("Visual Studio");
                VisualStudioIsForeground = visualStudioPattern.IsMatch(activeTitle.ToString());
                // Only transitions are handled, so a foreground state unchanged across ticks logs
                // nothing.
                if (VisualStudioIsForeground != LastTimeVisualStudioIsForeground)
                {
                    if (!VisualStudioIsForeground)
                    {
                        eventRec.ArtifactReference = "VisualStudio:Background";
                        lastActiveWindowCommonValue = "VisualStudio:Background";
                        // Only the move to the background is logged here. The foreground value is
                        // stored for later command events to pick up.
                        eventRec.ToLog();
                    }
                    else
                    {
                        eventRec.ArtifactReference = "VisualStudio:Foreground";
                        lastActiveWindowCommonValue = "VisualStudio:Foreground";
                    }
                    LastTimeVisualStudioIsForeground = VisualStudioIsForeground;
                }
            }
        }
    }
}
