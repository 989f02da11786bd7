using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using LogDataAnalysisTools;
using LogDataAnalysisTools.LogDataStore;

namespace Blaze.Charts.View
{
    /// <summary>
    /// Shows the charts of a log and the training website, one tab each.
    /// </summary>
    public class BlazeChartViewWindow : Form
    {
        // The first grouping and history length the charts' controls offer (Build, 50).
        private const string SequenceDelimiterEvent = "Build.BuildBegin";
        private const int NumHistoricalSessions = 50;
        private const int TrendLevel = 1;
        private const int CategoryLevel = 2;

        public BlazeChartViewWindow(string logFilePath, string websiteUrl)
        {
            this.Text = "Blaze Analytics";
            this.Size = new Size(1000, 640);
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            TabPage trendPage = new TabPage("Trend");
            TabPage categoryPage = new TabPage("Categories");
            TabPage infoPage = new TabPage("Info");
            tabs.TabPages.AddRange(new TabPage[] { trendPage, categoryPage, infoPage });
            this.Controls.Add(tabs);

            // Each chart regroups its own collection, so each gets one.
            TrendChart trendChart = new TrendChart(NumHistoricalSessions);
            trendChart.blazeTrendChartInitializeData(LoadLog(logFilePath, TrendLevel));
            trendChart.blazeTrendChart_Load(NumHistoricalSessions);
            trendPage.Controls.Add(trendChart);

            StackedBarChart stackedBarChart = new StackedBarChart();
            stackedBarChart.initializeSequencedEvents(LoadLog(logFilePath, CategoryLevel), SequenceDelimiterEvent, NumHistoricalSessions, CategoryLevel);
            stackedBarChart.StackedBarChart_Load();
            categoryPage.Controls.Add(stackedBarChart);

            AddInfoDisplay(infoPage, websiteUrl);
        }

        /// <summary>
        /// Reads the log classified at the level, drops the IDE's follow-up noise and cuts it into
        /// sessions at each build.
        /// </summary>
        private static LogDataCollection LoadLog(string logFilePath, int classificationLevel)
        {
            LogDataCollection LDC = new LogDataAnalysis().GetLogDataCollection();
            LDC.InitializeFromFile(logFilePath, classificationLevel);
            LDC.CleanBlazeLogData();
            LDC.GenerateSequencesInLogDataCollection(LogDataCollection.sequenceType.EventName, SequenceDelimiterEvent, 1000);
            return LDC;
        }

        /// <summary>
        /// The only method naming WPF types (BlazeInfoDisplay and its host).
        /// </summary>
        private void AddInfoDisplay(Control parent, string websiteUrl)
        {
            ElementHost host = new ElementHost();
            host.Dock = DockStyle.Fill;
            host.Child = new BlazeInfoDisplay(websiteUrl);
            parent.Controls.Add(host);
        }
    }
}
