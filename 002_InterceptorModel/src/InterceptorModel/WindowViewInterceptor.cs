using System;
using System.Text;
using EnvDTE;
using EnvDTE80;
using blazeDBInterface;
using System.IO;
using Blaze.State;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using System.Security.Cryptography;
using Microsoft.VisualStudio.TextManager.Interop;

namespace InterceptorModel
{
    /// <summary>
    /// Intercepts all WindowEvent types on VS editor open and close events, to add texteditor event model interceptor on the newly opened
    /// Visual Studio Editor.
    /// </summary>
    public class WindowViewInterceptor : AbstractInterceptor
    {
        public WindowViewInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec)
        {
            if (dteobj != null)
            {
                // The DTE object is cast to the OLE service provider so shell services, such as
                // the text manager, can be looked up through it.
                myServiceProviderObj = new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dteobj);
                if (myServiceProviderObj != null)
                {
                    ConnectionPt = new TextViewConnectionPoint(myServiceProviderObj);
                }
                else
                    EditorEventInterceptorErrorLog4Net.Error("Unable to initialze editor interceptor with null shell object");
            }
            else
                EditorEventInterceptorErrorLog4Net.Error("Unable to initialize shell object with null dte");
        }

        TextViewConnectionPoint ConnectionPt;
        EnvDTE.WindowEvents captureWindowEvents;
        ServiceProvider myServiceProviderObj;
        SolutionEvents _solutionEvents;

        /// <summary>
        /// Hooks window activation and closing, which attach and remove the text view listener,
        /// and the opening of a solution.
        /// </summary>
        public override void RegisterEvent()
        {
            if (!this.isDisposed && dteobj != null && ConnectionPt != null)
            {
                captureWindowEvents = dteobj.Events.get_WindowEvents(null);
                captureWindowEvents.WindowActivated += textViewOnWindowActivated;
                captureWindowEvents.WindowClosing += textViewOnWindowClosing;
                _solutionEvents = dteobj.Events.SolutionEvents;
                _solutionEvents.Opened += SolutionHasBeenOpened;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (captureWindowEvents != null)
            {
                captureWindowEvents.WindowActivated -= textViewOnWindowActivated;
                captureWindowEvents.WindowClosing -= textViewOnWindowClosing;
                captureWindowEvents = null;
            }
            if (_solutionEvents != null)
            {
                _solutionEvents.Opened -= SolutionHasBeenOpened;
                _solutionEvents = null;
            }
            if (ConnectionPt != null)
            {
                ConnectionPt.RemoveAllConnectionPoints();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called once a solution has been opened. Treats the active window as activated so its text view is intercepted.
        /// </summary>
        private void SolutionHasBeenOpened()
        {
            if (myServiceProviderObj != null)
            {
                EnvDTE.DTE dte = myServiceProviderObj.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
                // Only acts when a document is active. A solution opened with no document shown
                // records nothing.
                if (dte != null && dte.ActiveDocument != null && dte.ActiveWindow != null)
                    textViewOnWindowActivated(dte.ActiveWindow, null);
            }
        }
        
        /// <summary>
        /// Event hooked up to the VS Editor close event. Raises the windows closing event, and updates the LastEventTimestamp field.
        /// </summary>
        /// <remarks>EditorOnWindowClosing</remarks>
        private void textViewOnWindowClosing(Window Window)
        {
            // COM and null errors raised while reading a closing window are swallowed, so this
            // handler never throws back into Visual Studio.
            try
            {
                if (Window.Document != null)
                {
                    // This key must be built exactly as in textViewOnWindowActivated, from the
                    // document's full path, which stays when the caption changes. Otherwise the
                    // tracked listener is not found and stays attached.
                    string ActiveWindowName = Window.Document.FullName;
                    lastEventTime = DateTime.UtcNow;
                    if (ActiveWindowName != null)
                    {
                        ConnectionPt.RemoveConnectionPoint(ActiveWindowName);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            { }

            catch (NullReferenceException)
            { }
        }

        /// <summary>
        /// Records the newly activated window and attaches the text view listener to document windows.
        /// </summary>
        /// <param name="GotFocus">The window that received focus.</param>
        /// <param name="LostFocus">The window that lost focus.</param>
        /// <remarks>EditorOnWindowActivated</remarks>
        private void textViewOnWindowActivated(Window GotFocus, Window LostFocus)
        {
            if (GotFocus != null)
            {
                string ActiveWindowName = GotFocus.Caption.ToString();
                if (ActiveWindowName != null)
                {
                    // Non-document windows log their caption in clear text under "View.<caption>",
                    // e.g. "View.Solution Explorer".
                    eventRec.ArtifactReference = ActiveWindowName;
                    lastActiveWindowCommonValue = ActiveWindowName;
                    eventRec.Name = "View."+ActiveWindowName;
                    if (GotFocus.Document != null)
                    {                        
                        // The document's full path is the key used to find the open text view and
                        // to track its listener.
                        string ActiveFileName = GotFocus.Document.FullName;
                        if (ActiveFileName != null)
                        {
                            // Document windows log only the SHA-1 hex of the caption, so file
                            // names stay out of the log.
                            eventRec.ArtifactReference = WindowCode(ActiveWindowName);
                            lastActiveWindowCommonValue = WindowCode(ActiveWindowName);
                            eventRec.Name = "View.File";
                            // The listener keeps a copy of the record, so its caret and scroll
                            // entries carry this file's reference whichever window was activated
                            // last.
                            ConnectionPt.SetConnectionPoint(ActiveFileName, new EventRecordModel.EventLogConfiguration(eventRec));
                        }
                    }                    
                    eventRec.ToLog();
                    return;
                }
            }
            else
            {
                // A null focused window only bumps the counter and logs nothing.
                eventRec.Counter++;
            }
        }

        /// <summary>
        /// Performs a SHA1 Hash of the given string and returns the String, or returns an empty sstring if a SecurityException occurs.
        /// </summary>
        /// <param name="name">String to Hash</param>
        /// <remarks>WindowCode</remarks>
        private string WindowCode(string name)
        {
            // Returns an empty string when name is null or hashing raises a SecurityException.
            StringBuilder sb = new StringBuilder("");
            try
            {
                // Each UTF-16 char is copied as two bytes, so a 10-char caption hashes 20 bytes.
                // The result is always 40 hex characters.
                byte[] buf = new byte[name.Length * 2];
                Buffer.BlockCopy(name.ToCharArray(), 0, buf, 0, buf.Length);
                byte[] hash = SHA1.Create().ComputeHash(buf);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
            }
            catch (NullReferenceException)
            {
                // this is ok, can happen if hashing the active window returns a null reference.
            }
            catch (System.Security.SecurityException e)
            {
                EditorEventInterceptorErrorLog4Net.Error("Error hashing data" + e.ToString());
            }
            return sb.ToString();
        }

        static protected LogFileControl.Log4NetWrapper EditorEventInterceptorErrorLog4Net
        {
            get
            {
                LogFileControl.Log4NetWrapper aLog = new LogFileControl.Log4NetWrapper();
                aLog.SetupLog("Blaze");
                return aLog;
            }
            set
            {
                //no set logic.
            }
        }
    }
}
