// Stands in for the Visual Studio test runner's data-collector API
// (Microsoft.VisualStudio.TestTools.Execution), because Visual Studio cannot run here. Only the
// members the project calls are declared; the host (VisualStudio.StandIn.Host) raises the events.
namespace Microsoft.VisualStudio.TestTools.Execution
{
    using System;
    using System.Xml;

    /// <summary>
    /// Base of a data collector: the test runner creates it and hands it the run's events.
    /// </summary>
    public abstract class DataCollector
    {
        public abstract void Initialize(XmlElement configurationElement, DataCollectionEvents events, DataCollectionSink dataSink, DataCollectionLogger logger, DataCollectionEnvironmentContext environmentContext);
    }

    public class DataCollectionEvents
    {
        public event EventHandler<SessionStartEventArgs> SessionStart;
        public event EventHandler<SessionEndEventArgs> SessionEnd;
        public event EventHandler<TestCaseStartEventArgs> TestCaseStart;
        public event EventHandler<TestCaseEndEventArgs> TestCaseEnd;
        public event EventHandler<TestCaseFailedEventArgs> TestCaseFailed;

        internal void RaiseSessionStart(DataCollectionContext context)
        {
            SessionStart?.Invoke(this, new SessionStartEventArgs { Context = context });
        }

        internal void RaiseSessionEnd(DataCollectionContext context)
        {
            SessionEnd?.Invoke(this, new SessionEndEventArgs { Context = context });
        }

        /// <summary>
        /// In this stub one call raises a test case's start event, then its failure event only when
        /// failed is true, then its end event, all back to back. The Visual Studio test runner
        /// raises these events separately as each test case actually runs.
        /// </summary>
        internal void RaiseTestCase(DataCollectionContext context, string testCaseName, bool failed)
        {
            TestCaseStart?.Invoke(this, new TestCaseStartEventArgs { Context = context, TestCaseName = testCaseName });
            if (failed)
            {
                TestCaseFailed?.Invoke(this, new TestCaseFailedEventArgs { Context = context, TestCaseName = testCaseName });
            }
            TestCaseEnd?.Invoke(this, new TestCaseEndEventArgs { Context = context, TestCaseName = testCaseName });
        }
    }

    public class SessionId
    {
        private readonly Guid id;

        public SessionId(Guid id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }

    public class DataCollectionContext
    {
        public DataCollectionContext(SessionId sessionId)
        {
            SessionId = sessionId;
        }

        public SessionId SessionId { get; private set; }
    }

    public abstract class DataCollectionEventArgs : EventArgs
    {
        public DataCollectionContext Context { get; internal set; }
    }

    public class SessionStartEventArgs : DataCollectionEventArgs
    {
    }

    public class SessionEndEventArgs : DataCollectionEventArgs
    {
    }

    public abstract class TestCaseEventArgs : DataCollectionEventArgs
    {
        public string TestCaseName { get; internal set; }
    }

    public class TestCaseStartEventArgs : TestCaseEventArgs
    {
    }

    public class TestCaseEndEventArgs : TestCaseEventArgs
    {
    }

    public class TestCaseFailedEventArgs : TestCaseEventArgs
    {
    }

    public class DataCollectionSink
    {
    }

    public class DataCollectionLogger
    {
    }

    public class DataCollectionEnvironmentContext
    {
    }
}
