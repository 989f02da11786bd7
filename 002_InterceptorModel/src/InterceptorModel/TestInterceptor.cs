/*
 * Data collector that plugs into the Visual Studio test execution framework and logs the life
 * cycle of test sessions and test cases. The framework calls Initialize with its event source,
 * sink and logger, and Initialize joins five handlers to the session and test case events. Each
 * handler reuses one log record: it overwrites Name with a fixed event name and ArtifactReference
 * with the test case name or the session id, then writes the entry.
 */
using System;
using Microsoft.VisualStudio.TestTools.Execution;
using System.Xml;

namespace InterceptorModel
{
    /// <summary>
    /// This class handles the interception of the testrun events prior to data handling
    /// </summary>
    /// <seealso cref="Microsoft.VisualStudio.TestTools.Execution.DataCollector"/>
    class TestInterceptor : DataCollector
    {
        Microsoft.VisualStudio.TestTools.Execution.DataCollectionLogger dataLogger;
        DataCollectionSink dataSink;
        XmlElement configurationSettings;
        /// <summary>
        /// A single record serves every handler. Name and ArtifactReference are set before each
        /// ToLog, so those two fields never carry over from the previous entry.
        /// </summary>
        EventRecordModel.EventLogConfiguration eventRec = new EventRecordModel.EventLogConfiguration();
        DataCollectionEvents dataEvents;
        #region member methods
        #region DataCollector members
        /// <summary>
        /// Keeps the framework's events, sink and logger for the collector's lifetime, and joins the
        /// test case and session handlers to their events.
        /// </summary>
        public override void Initialize(XmlElement configurationElement, DataCollectionEvents events, DataCollectionSink sink, DataCollectionLogger logger, DataCollectionEnvironmentContext environmentContext)
        {
            this.dataEvents = events;
            this.dataLogger = logger;
            this.dataSink = sink;
            this.configurationSettings = configurationElement;
            dataEvents.TestCaseStart += new EventHandler<Microsoft.VisualStudio.TestTools.Execution.TestCaseStartEventArgs>(OnTestCaseStart);
            dataEvents.TestCaseEnd += new EventHandler<TestCaseEndEventArgs>(OnTestCaseEnd);
            // A failing test gets a separate Failed entry, written by its own handler, as well as
            // its Start and End entries.
            dataEvents.TestCaseFailed += new EventHandler<TestCaseFailedEventArgs>(OnTestCaseFailed);
            dataEvents.SessionStart += new EventHandler<SessionStartEventArgs>(OnSessionStart);
            dataEvents.SessionEnd += new EventHandler<SessionEndEventArgs>(OnSessionEnd);
        }
        private void OnTestCaseFailed(object sender, TestCaseFailedEventArgs e)
        {
            eventRec.Name = "Test.TestCase.Failed";
            eventRec.ArtifactReference = e.TestCaseName;
            eventRec.ToLog();
        }

        private void OnTestCaseEnd(object sender, TestCaseEndEventArgs e)
        {
            eventRec.Name = "Test.TestCase.End";
            eventRec.ArtifactReference = e.TestCaseName;
            eventRec.ToLog();
        }

        private void OnTestCaseStart(object sender, TestCaseStartEventArgs e)
        {
            eventRec.Name = "Test.TestCase.Start";
            eventRec.ArtifactReference = e.TestCaseName;
            eventRec.ToLog();
        }

        private void OnSessionEnd(object sender, SessionEndEventArgs e)
        {
            eventRec.Name = "Test.Session.End";
            // Start and end entries both take the id from the event context, so the two entries of
            // one session carry the same reference.
            eventRec.ArtifactReference = e.Context.SessionId.ToString();
            eventRec.ToLog();
        }

        private void OnSessionStart(object sender, SessionStartEventArgs e)
        {
            eventRec.Name = "Test.Session.Start";
            eventRec.ArtifactReference = e.Context.SessionId.ToString();
            eventRec.ToLog();
        }
        #endregion
        #endregion
    }
}
