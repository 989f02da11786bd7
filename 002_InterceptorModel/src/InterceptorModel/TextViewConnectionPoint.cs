using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;

namespace InterceptorModel
{
    public class TextViewConnectionPoint
    {
        private Microsoft.VisualStudio.TextManager.Interop.IVsTextManager vsTextMgr;
        /// <summary>
        /// IID of IVsTextViewEvents, the outgoing interface that TextViewListener implements.
        /// Connection points are looked up by it.
        /// </summary>
        Guid textViewGuid = new Guid(IID_IVsTextViewEvents);
        const string IID_IVsTextViewEvents = "E1965DA9-E791-49E2-9F9D-ED766D885967";
        private ServiceProvider myServiceProviderObj;

        /// <summary>
        /// Maps each window key to its Advise cookie. A key being present means a listener is
        /// attached, and the cookie is needed to Unadvise it.
        /// </summary>
        private Dictionary<string, uint> activeWindowTracking;
        private Dictionary<IntPtr, uint> activeWindowInt;

        private IConnectionPoint connPoint;
        private uint connCookie;

        public TextViewConnectionPoint(ServiceProvider serviceProvider)
        {
            myServiceProviderObj = serviceProvider;
            vsTextMgr = myServiceProviderObj.GetService(typeof(Microsoft.VisualStudio.TextManager.Interop.SVsTextManager)) as IVsTextManager;
            activeWindowTracking = new Dictionary<string, uint>();
            activeWindowInt = new Dictionary<IntPtr, uint>();
        }

        /// <summary>
        /// Returns false only when the key is already tracked. If no connection point is found or
        /// Advise fails, nothing is tracked and it still returns true, so a later activation tries
        /// again.
        /// </summary>
        public bool SetConnectionPoint(string ActiveWindowName, object eventRec)
        {
            if (activeWindowTracking.ContainsKey(ActiveWindowName))
            {
                return false;
            }	//This connection point is open.
            // Obtain a reference to a connection point by querying the text view.
            // The connection point is identified by the GUID of the outgoing interface you want to be called on.
            // Then rise a text view event, without being bothered by the implementation location of the text view.
            connPoint = GetConnectionPoint(1, GetTextView(ActiveWindowName));
            if (connPoint != null)
            {
                try
                {
                    TextViewListener listener = new TextViewListener(eventRec);
                    // The cookie is also left in connCookie, but removal only uses the copy stored
                    // in the map.
                    connPoint.Advise(listener, out connCookie);
                    activeWindowTracking.Add(ActiveWindowName, connCookie);
                }
                catch (System.SystemException e) 
                {
                }
            }
            return true;
        }

        public void RemoveConnectionPoint(string ActiveWindowName)
        {
            if (ActiveWindowName != null)
            {
                if (activeWindowTracking.ContainsKey(ActiveWindowName))
                {
                    try
                    {
                        // Unadvise needs the text view still open under the same key. If it is
                        // gone, the NullReferenceException is caught and the entry is still
                        // removed, so a later activation of that file attaches a new listener.
                        GetConnectionPoint(0, GetTextView(ActiveWindowName)).Unadvise(activeWindowTracking[ActiveWindowName]);
                    }
                    catch (System.ArgumentException)
                    { }
                    catch (System.NullReferenceException)
                    { }
                    activeWindowTracking.Remove(ActiveWindowName);
                }
            }
        }

        /// <summary>
        /// Removes every listener still attached, e.g. when recording stops.
        /// </summary>
        public void RemoveAllConnectionPoints()
        {
            foreach (string ActiveWindowName in new List<string>(activeWindowTracking.Keys))
            {
                RemoveConnectionPoint(ActiveWindowName);
            }
        }

        /// <summary>
        /// getActiveFlag is not read, so 0 and 1 return the same connection point.
        /// </summary>
        public IConnectionPoint GetConnectionPoint(int getActiveFlag, IVsTextView view)
        {
            if (view == null)
            {
                return null;
            }

            IConnectionPointContainer cpContainer = view as IConnectionPointContainer;
            if (cpContainer != null)
            {
                IConnectionPoint cp;
                cpContainer.FindConnectionPoint(ref textViewGuid, out cp);
                return cp;
            }
            return null;
        }

        /// <summary>
        /// Based on a fully qualified path, returns the Guid textview containing the code window.
        /// </summary>
        /// <param name="path">string containing file path info['FullName']. </param>
        /// <returns>IVsTextView to containing the text view of the current file.</returns>
        private IVsTextView GetTextView(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            Microsoft.VisualStudio.Shell.Interop.IVsUIHierarchy root;
            uint itemid;
            IVsWindowFrame docFrame;
            // Guid.Empty matches the document under any logical view. A path that is not an open
            // document yields null.
            if (VsShellUtilities.IsDocumentOpen(myServiceProviderObj, path, Guid.Empty, out root, out itemid, out docFrame))
            {
                return VsShellUtilities.GetTextView(docFrame);
            }
            return null;
        }

    }
}
