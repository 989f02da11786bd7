/*
 * A Windows Forms control that draws a stacked column chart of log events by category, plus a
 * helper class holding the parallel label and value lists for the "Show last" track bar. Data is
 * set up by initializeSequencedEvents. After that, the combo and track bar handlers record how
 * much must be rebuilt in reinitializeLevel. drawButton_Click rebuilds only that much and calls
 * StackedBarChart_Load to bind and style the chart. StackedBarChart_Load always hides the progress
 * bar, re-enables the button and resets the level, whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.ComponentModel;
using LogDataAnalysisTools.LogDataStore;
using LogDataAnalysisTools.AnalysisTools;

namespace Blaze.Charts.View
{
    public class StackedBarChart : ChartControl
    {
        private LogDataCollection LDC;
        private LogDataSequecncedAnalysisByCategory lsd;
        private IContainer components = null;
        private Chart stackedBarChart;
        private Font axisLabelFont = new Font("Arial", 12);
        private Font axisTitleFont = new Font("Arial", 14);
        private Font titleFont = new Font("Arial", 16, FontStyle.Bold);
        private Color labelColor = Color.Black;

        //Sequenced
        private string SequenceDelimiterEvent = "Build.BuildBegin";
        /// <summary>
        /// Category rows built from LDC; while this stays null, StackedBarChart_Load skips drawing.
        /// </summary>
        private IEnumerable<LogDataSequecncedAnalysisByCategory.SequencesByCateogryRec> SessionsByCategoryData;
        /// <summary>
        /// How many past sequences to analyse; it is reset from the track bar's selected value on
        /// each rebuild.
        /// </summary>
        private int maxSequences;
        private String XAxisFieldName = "sequenceNum";
        private String YAxisFieldName = "sequenceCount";
        /// <summary>
        /// Category depth passed to the analysis; it keeps the value given to
        /// initializeSequencedEvents.
        /// </summary>
        private int categoryLevel = 2;

        
        public StackedBarChart()
        {
            InitializeComponent();
            stackedBarChart.Titles.Add(new Title("Events by Category", Docking.Top, titleFont, labelColor));
            AddChartToControl(stackedBarChart);
            this.Dock = DockStyle.Fill;

            this.XscaleComboLabel.Text = "Analyze data between each:";
            // The X arrays are parallel by combo index. "Day" has a null delimiter, which selects
            // date-based sequencing and the "LastDate" field.
            this.XAxisParam.Option = new String[] { "Build", "Debug", "Day" };
            this.XAxisParam.AltValue = new String[] { "Build.BuildBegin", "Debug.Debug Run Mode", null };
            this.XAxisParam.Value = new String[] { "sequenceNum", "sequenceNum", "LastDate" };

            this.YAxisParam.Option = new String[] { "Count", "Time" };
            this.YAxisParam.Value = new String[] { "sequenceCount", "sequenceValue" };
            this.YValuesCombo.DataSource = YAxisParam.GetOptions();
            this.XscaleCombo.DataSource = XAxisParam.GetOptions();

            drawButton.Click += drawButton_Click;
            
            // The Y selector is hidden, so users never change the Y field from the combo.
            this.YValuesCombo.Hide();
            this.YValuesComboLabel.Hide();
            this.TrackBarLabel.Text = "Show last:";
            // With five timeline entries the maximum is 4; the initial value 1 picks the second
            // entry, such as 50 in numeric mode.
            this.trackBar1.Maximum = TimelineForTrackBar.GetSize() - 1;
            this.trackBar1.Value = 1;

            this.XscaleCombo.SelectedIndexChanged += XscaleCombo_SelectedIndexChanged;
            this.YValuesCombo.SelectedIndexChanged += ValuesCombo_SelectedIndexChanged;
            this.trackBar1.Scroll += trackBar1_Scroll;

        }

        
        /// <summary>
        /// Must run before drawing. Without it lsd stays null, so a draw only resets the controls
        /// and shows no data.
        /// </summary>
        public void initializeSequencedEvents(LogDataCollection LDC, String sequenceDelimiterEvent, int NumHistoricalSessions, int categoryLevel)
        {
            this.LDC = LDC;
            this.SequenceDelimiterEvent = sequenceDelimiterEvent;
            this.categoryLevel = categoryLevel;
            this.lsd = new LogDataSequecncedAnalysisByCategory();
            this.maxSequences = NumHistoricalSessions;
            // Builds the initial data right away, so the first draw can use it without any
            // rebuild.
            this.SessionsByCategoryData = lsd.GenerateSessionByCategoryData(LDC, maxSequences, categoryLevel);

        }

        public void StackedBarChart_Load()
        {
            try
            {
                if (SessionsByCategoryData != null)
                {
                 
                    this.YAxisFieldName = YAxisParam.GetValue(YValuesCombo.SelectedIndex);
                    this.XAxisFieldName = XAxisParam.GetValue(XscaleCombo.SelectedIndex);

                    stackedBarChart.DataBindings.Clear();
                    // Creates one series per distinct "Category" value, with X and Y taken from
                    // the chosen field names.
                    stackedBarChart.DataBindCrossTable(
                         SessionsByCategoryData, "Category", XAxisFieldName, YAxisFieldName, "");

                    LabelStyle dateLabelStyle = new LabelStyle();
                    dateLabelStyle.Format = "yy-MMM-dd";

                    LabelStyle labelStyle = new LabelStyle();
                    // "#" shows whole-number sequence indexes on the X axis.
                    labelStyle.Format = "#";

                    stackedBarChart.ChartAreas[0].AxisX.Title = XAxisParam.GetOption(XscaleCombo.SelectedIndex);
                    stackedBarChart.ChartAreas[0].AxisY.Title = YAxisParam.GetOption(YValuesCombo.SelectedIndex);

                    stackedBarChart.ChartAreas[0].AxisY.TitleFont = axisTitleFont;
                    stackedBarChart.ChartAreas[0].AxisX.TitleFont = axisTitleFont;

                    // A date field needs date-typed X values and a date label format. Any other
                    // field is treated as an integer sequence number.
                    if (XAxisFieldName.Equals("LastDate"))
                    {
                        stackedBarChart.ChartAreas[0].AxisX.LabelStyle = dateLabelStyle;

                        foreach (Series ser in stackedBarChart.Series)
                        {
                            ser.ChartType = SeriesChartType.StackedColumn;
                            ser.XValueType = ChartValueType.Date;
                        }
                    }
                    else
                    {
                        stackedBarChart.ChartAreas[0].AxisX.LabelStyle = labelStyle;

                        foreach (Series ser in stackedBarChart.Series)
                        {
                            ser.ChartType = SeriesChartType.StackedColumn;
                            ser.XValueType = ChartValueType.Int32;
                        }
                    }
                }
                
            }
            catch (NullReferenceException)
            {
                
            }
            finally
            {
                // Runs even when there is no data or the try block throws, so the button never
                // stays disabled.
                this.progressBar1.Hide();
                this.drawButton.Enabled = true;
                this.reinitializeLevel = 0;
            }
        }
        protected void XscaleCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A non-null alternate value means event-delimited sequences, so the track bar offers
            // counts. A null value means "Day", so it offers day spans.
            if (XAxisParam.GetAltValue(XscaleCombo.SelectedIndex) != null)
            {
                TimelineForTrackBar.initializeNums();
            }
            else
            {
                TimelineForTrackBar.initializeDates();
            }
            UpdateTBLabels(TimelineForTrackBar.GetTags());
            this.trackBar1.Maximum = TimelineForTrackBar.GetSize() - 1;
            // Level 2 forces full re-sequencing on the next draw.
            this.reinitializeLevel = 2;
        }
        void trackBar1_Scroll(object sender, EventArgs e)
        {
            // Only raises the level, so a scroll after an X-scale change still keeps the full
            // rebuild at level 2.
            if (reinitializeLevel < 1)
            {
                reinitializeLevel = 1;
            }
        }
        void ValuesCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Level 0 redraws the existing data. Level 1 regenerates it with the new track bar span.
        /// Level 2 first re-sequences LDC by the selected delimiter or by day, then regenerates.
        /// </summary>
        protected void drawButton_Click(object sender, EventArgs e)
        {
            this.drawButton.Enabled = false;
            // Clearing first means the cross-table binding starts from an empty series collection.
            stackedBarChart.Series.Clear();
            stackedBarChart.DataBindings.Clear();

            switch (reinitializeLevel)
            {
                case 1:
                    if (this.lsd != null)
                    {
                        maxSequences = TimelineForTrackBar.GetValue(trackBar1.Value);
                        this.SessionsByCategoryData = lsd.GenerateSessionByCategoryData(this.LDC, maxSequences, categoryLevel);
                    }
                    break;
                case 2:
                    // Reads the delimiter before re-sequencing: with "Debug" this becomes
                    // "Debug.Debug Run Mode".
                    this.SequenceDelimiterEvent = XAxisParam.GetAltValue(XscaleCombo.SelectedIndex);
                    if (this.lsd != null)
                    {
                        maxSequences = TimelineForTrackBar.GetValue(trackBar1.Value); 
                        if (this.SequenceDelimiterEvent != null)
                        {
                            // Re-sequences the collection before the category data is regenerated
                            // from it.
                            LDC.GenerateSequencesInLogDataCollection(LogDataCollection.sequenceType.EventName, this.SequenceDelimiterEvent, 1000);
                        }
                        else
                        {
                            LDC.GenerateSequencesInLogDataCollection(LogDataCollection.sequenceType.Day, null, 1000);
                        }
                        this.SessionsByCategoryData = lsd.GenerateSessionByCategoryData(this.LDC, maxSequences, categoryLevel);
                    }
                    break;
                default:
                    break;
            }

            StackedBarChart_Load();
            this.reinitializeLevel = 0;
        }

        /// <summary>
        /// Uses Invoke so that the progress bar is only touched on the chart's UI thread.
        /// </summary>
        private void SessionsByCategoryProgressEvent(object sender, int progress)
        {
            stackedBarChart.Invoke(new MethodInvoker(delegate() {
                progressBar1.Value = progress; progressBar1.Refresh(); }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the chart with a single area and a single legend. StackedBarChart_Load relies on
        /// ChartAreas[0].
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            this.stackedBarChart = new Chart();
            ((ISupportInitialize)(this.stackedBarChart)).BeginInit();
            this.SuspendLayout();
            // 
            // stackedBarChart
            // 
            chartArea1.Name = "ChartArea1";
            this.stackedBarChart.ChartAreas.Add(chartArea1);
            this.stackedBarChart.Dock = DockStyle.Fill;
            legend1.Name = "Legend1";
            this.stackedBarChart.Legends.Add(legend1);
            this.stackedBarChart.Location = new Point(0, 0);
            this.stackedBarChart.Margin = new Padding(4);
            this.stackedBarChart.Name = "chart1";
            this.stackedBarChart.Size = new Size(900, 514);
            this.stackedBarChart.TabIndex = 0;
            this.stackedBarChart.Text = "chart1";
            // 
            // StackedBarChart
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.stackedBarChart);
            this.Margin = new Padding(4);
            this.Name = "StackedBarChart";
            this.Size = new Size(981, 514);
            this.Controls.SetChildIndex(this.stackedBarChart, 0);
            ((ISupportInitialize)(this.stackedBarChart)).EndInit();
            this.ResumeLayout(false);
        }
    }
    /// <summary>
    /// Tag and Value are parallel arrays: the Tag entry at an index is the label for the Value
    /// entry at the same index.
    /// </summary>
    public class TimeLineValue
        {
            public TimeLineValue()
            {
                // Starts in numeric mode, with five entries from 10 to 1000.
                this.initializeNums();
            }
        
        public void initializeDates()
        {
            Tag = new String[]{ "Day", "Week", "Month", "Quarter", "Year"};
            // Values are day counts, for example "Quarter" maps to 90.
            Value = new int[] { 1, 7, 30, 90, 365 };
        }
        
        public void initializeNums()
        {
            Tag = new String[] { "10", "50", "100", "300", "1000" };
            Value = new int[] { 10, 50, 100, 300, 1000 };
        }
        public String[] Tag { get; set; }
        public int[] Value { get; set; }

        public int GetValue(int index)
        {
            // An index past the end falls back to the first entry; for example, GetValue(7) in
            // numeric mode returns 10.
            if (index < Value.Count())
            {
                return Value[index];
            }
            else { return Value[0]; }
        }
        public int GetSize()
        {
            return Value.Count();
        }
        public String GetTag(int index)
        {
            // Uses the same fallback as GetValue: an index past the end returns the first tag.
            if (index < Tag.Count()){
                return Tag[index];
            }else { return Tag[0]; }
        }
        public String[] GetTags()
        {
            return Tag;
        }
    }
}
