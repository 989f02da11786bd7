using System.ComponentModel;

namespace DRAVEVIO.Commons.Mvvm
{
    /// <summary>
    /// Represents an abstract class that implements <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        #region Protected Method(s)
        
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The sender is always this view model, and the property name is passed through
                // unchecked.
                handler( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion

        #region Public Event(s)

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
