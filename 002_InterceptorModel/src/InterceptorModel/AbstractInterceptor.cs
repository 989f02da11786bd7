/*
 * Base for interceptors that hook Visual Studio automation events and write entries through a log
 * configuration record. The constructor resolves the DTE automation object from the service
 * provider and leaves it null if the COM lookup throws, so subclasses check it before hooking
 * events in RegisterEvent. Dispose(bool) marks the instance disposed, and subclasses override it
 * to unhook their handlers first. Every subclass shares two static fields: lastEventTime, which
 * event handlers stamp and the inactivity timer reads, and lastActiveWindowCommonValue, the last
 * window reference that command entries reuse.
 */
using System;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using Blaze.State;
using System.Security.Cryptography;

namespace InterceptorModel
{
    /// <summary>
    /// Abstract handler for immediate handling of VS event handlers
    /// </summary>
    public abstract class AbstractInterceptor : IDisposable
    {
        protected EnvDTE.DTE dteobj;

        protected EventRecordModel.EventLogConfiguration eventRec;

        protected bool isDisposed = false;
        protected static DateTime lastEventTime;
        protected static string lastActiveWindowCommonValue;

        protected AbstractInterceptor(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec)
        {
            this.eventRec = eventRec;
            try
            {
                dteobj = serviceProvider.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException e)
            {
                AbstractInterceptorErrorLog4Net.Error("COM Object invalid when creating interceptor for " + this.eventRec.Name);
                dteobj = null;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                AbstractInterceptorErrorLog4Net.Error("COM Object exception creating interceptor for " + this.eventRec.Name);
                dteobj = null;
            }
        }

        virtual public void RegisterEvent() 
        {
            
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            isDisposed = true;
        }

        #endregion
        /// <summary>
        /// Each read builds a new wrapper and sets it up for the "Blaze" log, so nothing is cached
        /// between calls.
        /// </summary>
        protected static LogFileControl.Log4NetWrapper AbstractInterceptorErrorLog4Net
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
