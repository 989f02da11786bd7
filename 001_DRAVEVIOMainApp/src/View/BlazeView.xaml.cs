namespace DRAVEVIO.MainApp.View
{
    using System.Windows.Controls;

    /// <summary>
    /// The content of the Blaze tool window: the toolbar, the navbar and the selected content
    /// view, bound to the BlazeViewModel through the ViewModelLocator.
    /// </summary>
    public partial class BlazeView : UserControl
    {
        public BlazeView()
        {
            InitializeComponent();
        }
    }
}
