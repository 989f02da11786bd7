/*
 * Hosts a web browser that navigates to the URL given at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Blaze.Charts.View
{
    /// <summary>
    /// Interaction logic for BlazeInfoDisplay.xaml
    /// </summary>
    public partial class BlazeInfoDisplay : UserControl
    {
        public BlazeInfoDisplay(string websiteURL)
        {
            InitializeComponent();
            loadWebBrowser(websiteURL);
        }

        void loadWebBrowser(string websiteURL)
        {
            try
            {
                // A null URL leaves the browser with no source; a malformed one makes the Uri
                // constructor throw, and the catch keeps the control usable.
                if (websiteURL != null)
                    newWebBrowser.Source = new Uri(websiteURL);  
            }
            catch (System.SystemException) 
            { 
                // Invalid URL
            }


        }



    }
}
