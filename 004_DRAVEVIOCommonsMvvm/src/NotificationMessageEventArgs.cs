using System;

namespace DRAVEVIO.Commons.Mvvm
{
    /// <summary>
    /// Represents a sealed class that inherits from <see cref="EventArgs"/>.
    /// This sealed class represents the event data for a notification message event.
    /// </summary>
    public sealed class NotificationMessageEventArgs : EventArgs
    {
        #region Constructor Method(s)

        /// <summary>
        /// Constructs a new instance of the sealed class <see cref="NotificationMessageEventArgs"/>
        /// </summary>
        public NotificationMessageEventArgs(string notification)
        {
            // The notification is stored as given, so it may be null or empty; the private setter
            // keeps it fixed after construction, and handlers must check it themselves.
            Notification = notification;
        }
        
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the readonly notification for the sealed class <see cref="NotificationMessageEventArgs"/>
        /// </summary>
        public string Notification { get; private set; }

        #endregion
    }
}
