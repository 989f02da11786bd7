using Blaze.DependencyInjection;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Gets the Blaze view model.
        /// </summary>
        public BlazeViewModel BlazeViewModel
        {
            get
            {
                // Each access resolves again from the container, so bindings get whatever instance
                // is registered at that moment.
                return ServiceLocator.Resolve<BlazeViewModel>();
            }
        }
    }
}
