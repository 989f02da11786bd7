namespace DRAVEVIO.MainApp.View
{
    using System;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Finds the package's tool windows, creating them on request.
    /// </summary>
    public interface IToolWindowFinder
    {
        ToolWindowPane FindToolWindow(Type type, int id, bool create);
    }

    /// <summary>
    /// Shows the package's views.
    /// </summary>
    public class ViewManager
    {
        private readonly IToolWindowFinder toolWindowFinder;

        public ViewManager(IToolWindowFinder toolWindowFinder)
        {
            this.toolWindowFinder = toolWindowFinder;
        }

        /// <summary>
        /// Shows the Blaze tool window.
        /// </summary>
        public void ShowBlaze()
        {
            ShowToolWindow(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handler of the tool window menu command: finds or creates the single instance of the
        /// Blaze tool window and shows its frame.
        /// </summary>
        public void ShowToolWindow(object sender, EventArgs e)
        {
            ToolWindowPane window = toolWindowFinder.FindToolWindow(typeof(BlazeToolWindow), 0, true);
            if ((null == window) || (null == window.Frame))
            {
                throw new NotSupportedException(Resources.CannotCreateWindow);
            }
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            windowFrame.Show();
        }
    }
}
