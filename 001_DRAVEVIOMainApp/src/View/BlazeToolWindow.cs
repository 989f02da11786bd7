namespace DRAVEVIO.MainApp.View
{
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class BlazeToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlazeToolWindow"/> class.
        /// </summary>
        public BlazeToolWindow() : base(null)
        {
            // The window title comes from resources.
            this.Caption = Resources.ToolWindowTitle;
            this.BitmapResourceID = 611;
            // Index 0 selects the first image in the bitmap strip named by BitmapResourceID.
            this.BitmapIndex = 0;

            // The pane hosts this WPF control as its whole content. Each pane instance gets its
            // own view.
            this.Content = new BlazeView();
        }
    }
}
