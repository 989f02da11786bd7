/*
 * Writes one entry that records the running Visual Studio version and edition, read from the DTE
 * object, through the given record or a new default one. Nothing is written once the instance is
 * disposed or when the DTE lookup failed.
 */
using System;
using EnvDTE80;
using EnvDTE;
using BlazeDataInterface;
using Blaze.State;
using System.Net.NetworkInformation;
using System.Diagnostics.CodeAnalysis;

namespace InterceptorModel
{
    internal class BlazeSessionInfo : AbstractInterceptor
    {
        public BlazeSessionInfo(System.IServiceProvider serviceProvider, EventRecordModel.EventLogConfiguration eventRec) : base(serviceProvider, eventRec) { }
        public BlazeSessionInfo(System.IServiceProvider serviceProvider) : base(serviceProvider, 
            new EventRecordModel.EventLogConfiguration())
        {
        }
        public void LogBlazeStartInfo()
        {
            if ((!isDisposed) && (dteobj != null))
            {
                eventRec.ArtifactReference = "Visual Studio " + dteobj.Version + " " + dteobj.Edition;
                eventRec.ToLog();
            }
        }
    }
}
