/*
 * Holds one process-wide TaskScheduler built from a synchronization context. It is created on the
 * first InitializeCurrentContext call, and later calls return early and keep it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DRAVEVIO.MainApp.ViewModel
{
    internal class TaskSchedulerSynchronizationContextSingleton
    {
        static TaskScheduler currentContext;

        internal static TaskScheduler CurrentContext
        {
            get
            {
                return currentContext;
            }
            private set
            {
                currentContext = value;
            }
        }

        internal static void InitializeCurrentContext()
        {
            if (CurrentContext != null)
            {
                return;
            }

            // FromCurrentSynchronizationContext throws when the thread has no current context, so
            // a plain SynchronizationContext is installed first.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }

            CurrentContext = TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
