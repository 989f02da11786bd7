/*
 * Logs each execution of one specific Visual Studio command. RegisterEvent asks DTE for the
 * CommandEvents filtered by the record's Guid and EventID. The AfterExecute handler writes the
 * record, tagged with the last active window reference when one has been set, then stamps the
 * shared activity time and raises AfterExecute for listeners.
 */
using System;
using EnvDTE;
using EnvDTE80;

namespace InterceptorModel
{
    /// <summary>
    /// DteEvents interceptor for capturing any EnvDTE.CommandEvents types.
    /// </summary>
    public class CommandInterceptor : AbstractInterceptor
    {
        public CommandInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }

        

        public CommandInterceptor(System.IServiceProvider serviceProvider) : base(serviceProvider,
            new EventRecordModel.EventLogConfiguration()
{
    
}
)
        {

        }
        
        public event EventHandler<EventArgs> AfterExecute;
        private CommandEvents commandEvents;

        /// <summary>
        /// Hooks the AfterExecute event of this entry's command, by its Guid and ID.
        /// </summary>
        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null)
            {
                // The CommandEvents object is filtered to this record's command, so each command
                // needs its own interceptor. The field keeps the object so Dispose can unhook from
                // it.
                commandEvents = dteobj.Events.get_CommandEvents(eventRec.Guid, eventRec.EventID);
                commandEvents.AfterExecute += OnAfterExecute;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (commandEvents != null)
            {
                commandEvents.AfterExecute -= OnAfterExecute;
                commandEvents = null;
            }
            base.Dispose(disposing);
        }

        
        /// <summary>
        /// Raise the CommandEventsAfterExecute event through interface
        /// </summary>
        private void OnAfterExecute(string Guid, int ID, object CustomIn, object CustomOut)
        {
            // This static value is set by window activation and by the foreground check, so the
            // entry names whatever was current when the command ran. While it is still null, the
            // record keeps its earlier ArtifactReference.
            if (lastActiveWindowCommonValue != null)
            {
                eventRec.ArtifactReference = lastActiveWindowCommonValue;
            }
            eventRec.ToLog();
            lastEventTime = DateTime.UtcNow;
            if (AfterExecute != null)
            {
                AfterExecute(this, new EventArgs());
            }
        }
    }
}
