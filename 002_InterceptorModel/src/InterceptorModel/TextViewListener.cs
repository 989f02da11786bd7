using System;
using Microsoft.VisualStudio.TextManager.Interop;

namespace InterceptorModel
{
    internal class TextViewListener : IVsTextViewEvents
    {
        EventRecordModel.EventLogConfiguration eventRec;

        public TextViewListener(object eventRec)
        {
            // The handlers read this record on every event, so callers must pass an
            // EventLogConfiguration.
            this.eventRec = eventRec as EventRecordModel.EventLogConfiguration;
        }

        #region IVsTextViewEvents Members

        private int scrollCount = 0;
        private int lastScrollPos = 0;
        private const int scrollCountReportingInterval = 25;
        private const int scrollPositionMoveReportingSize = 10;
        /// <summary>
        /// Handles the caret change event.
        /// </summary>
        /// <param name="pView">The changed text view</param>
        /// <param name="iNewLine">New position of caret</param>
        /// <param name="iOldLine">Old position of the caret</param>
        public void OnChangeCaretLine(IVsTextView pView, int iNewLine, int iOldLine)
        {
            // A jump of three or more lines is logged. For example, line 10 to 13 logs, but 10 to
            // 12 does not.
            if (Math.Abs(iNewLine - iOldLine) > 2)  // moving more than 2 can indicate a scrollbar.
            {
                // A fresh record copies the identity fields, so the shared record's Name and
                // reference are left unchanged.
                new EventRecordModel.EventLogConfiguration()
                {
                    Name = "View.OnChangeCaretLine",
                    ArtifactReference = eventRec.ArtifactReference + "/" + iNewLine.ToString(),
                    Guid = eventRec.Guid,
                    TypeName = eventRec.TypeName,
                    EventID = eventRec.EventID,
                    Class1 = eventRec.Class1
                }.ToLog();
            }
        }

        /// <summary>
        /// Handles the scroll event. Scrolling the window generates an event for each scroll movement. 
        /// To limit data collected, we only record every 25th event, or a jump of more than 10 units.
        /// </summary>
        /// <param name="pView">Current text view that is being scrolled</param>
        public void OnChangeScrollInfo(IVsTextView pView, int iBar, int iMinUnit, int iMaxUnits, int iVisibleUnits, int iFirstVisibleUnit)
        {
            scrollCount++;
            // Logs every 25th call, or when the first visible unit moves more than 10 since the
            // previous call. For example, 100 to 111 logs but 100 to 110 does not. Both scroll
            // bars feed the same counter and position.
            if (scrollCount % scrollCountReportingInterval == 0 ||
                Math.Abs(lastScrollPos-iFirstVisibleUnit) > scrollPositionMoveReportingSize)
            {
                EventRecordModel.EventLogConfiguration scrollEvent = new EventRecordModel.EventLogConfiguration();
                scrollEvent.Name = "View.OnChangeScrollInfo";
                scrollEvent.ArtifactReference = eventRec.ArtifactReference + "/" + iFirstVisibleUnit.ToString() + ":" + iVisibleUnits;
                scrollEvent.Guid = eventRec.Guid;
                scrollEvent.TypeName = eventRec.TypeName;
                scrollEvent.EventID = eventRec.EventID;
                scrollEvent.Class1 = eventRec.Class1;
                scrollEvent.ToLog();
            }
            // Updated on every call, so a slow drift in small steps never triggers the jump rule
            // by itself.
            lastScrollPos = iFirstVisibleUnit;
        }

        public void OnKillFocus(IVsTextView pView)
        {
           
        }

        public void OnSetBuffer(IVsTextView pView, IVsTextLines pBuffer)
        {


        }

        public void OnSetFocus(IVsTextView pView)
        {
            
        }
        #endregion
    }
}
