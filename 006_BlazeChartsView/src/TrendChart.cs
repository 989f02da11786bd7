/*
 * Draws navigation and edit ratios against dates as two line series built from a log data
 * collection, using the axis options, combo boxes, track bar and draw button from ChartControl.
 * The public constructor chains to the protected one, which sets up the chart and wires the
 * events, then creates both analysis objects. blazeTrendChartInitializeData must run before any
 * draw so LDC is set. Combo and track bar events only record a reinitializeLevel. drawButton_Click
 * acts on that level, then blazeTrendChart_Load rebuilds both series.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Blaze.Charts.View
{
    public class TrendChart : ChartControl
    {
        /// <summary>
        /// blazeTrendChart_Load fills NavRatioData through CalcNavRatioForEachSession and
        /// EditRatioData through CalcEditRatio; if either is null, its series is skipped.
        /// </summary>
        private LogDataAnalysisTools.AnalysisTools.LogDataSequencedAnalysis EditRatioData;
        private LogDataAnalysisTools.AnalysisTools.LogDataSequencedAnalysis NavRatioData;
        private LogDataAnalysisTools.LogDataStore.LogDataCollection LDC;
        /// <summary>
        /// Point limit passed to SmoothValuePerSequence; the constructor sets it, and
        /// drawButton_Click replaces it from the track bar at level 1 or 2.
        /// </summary>
        private int numHistoricalSessions; 
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataVisualization.Charting.Chart trendChart;

        protected Font axisLabelFont = new Font("Arial", 12);
        protected Font axisTitleFont = new Font("Arial", 14);
        protected Font titleFont = new Font("Arial", 16, FontStyle.Bold);
        protected Color labelColor = Color.Black;

        protected TrendChart()
        {
            InitializeComponent();
            AddChartToControl(trendChart);
            trendChart.Titles.Add(new System.Windows.Forms.DataVisualization.Charting.Title("Metrics Trend", System.Windows.Forms.DataVisualization.Charting.Docking.Top, axisTitleFont, labelColor));
            LabelStyle style = new LabelStyle(); style.Format = "yy-MMM-dd"; style.Font = axisLabelFont;
            trendChart.ChartAreas[0].AxisX.LabelStyle = style;
            trendChart.ChartAreas[0].AxisX.TitleFont = axisTitleFont;
            trendChart.ChartAreas[0].AxisY.TitleFont = axisTitleFont;
            this.Dock = DockStyle.Fill;
            // The X arrays are parallel: the selected option's index picks the AltValue event name
            // used to regenerate sequences, so index 1, Debug, gives "Debug.Debug Run Mode".
            XAxisParam.Option = new string[] { "Build", "Debug" };
            XAxisParam.AltValue = new string[] { "Build.BuildBegin", "Debug.Debug Run Mode" };
            XAxisParam.Value = new string[] { "sequenceNum", "sequenceNum" };
            XscaleComboLabel.Text = "Analyze data between each:";

            YAxisParam.Option = new string[] { "Count", "Time" };
            YAxisParam.Value = new string[] { "sequenceCount", "sequenceValue" };
            YValuesCombo.DataSource = YAxisParam.GetOptions();
            XscaleCombo.DataSource = XAxisParam.GetOptions();
            drawButton.Click += new EventHandler(this.drawButton_Click);
            // The Y options are bound but hidden; the plotted values are ratios, titled "Ratio"
            // below.
            YValuesCombo.Hide();
            YValuesComboLabel.Hide();
            trendChart.ChartAreas[0].AxisY.Title = "Ratio";

            //set max data points
            TrackBarLabel.Text = "Max data points";
            TimelineForTrackBar.initializeNums();
            UpdateTBLabels(TimelineForTrackBar.GetTags());
            // Maximum is the last index into TimelineForTrackBar, so each track bar position maps
            // to one of its entries; the start position is index 1.
            trackBar1.Maximum = TimelineForTrackBar.GetSize() - 1;
            trackBar1.Value = 1;
            // Handlers are attached after DataSource is bound, so binding the combos here does not
            // raise reinitializeLevel.
            XscaleCombo.SelectedIndexChanged += new EventHandler(this.XscaleCombo_SelectedIndexChanged);
            YValuesCombo.SelectedIndexChanged += new EventHandler(this.ValuesCombo_SelectedIndexChanged);
            trackBar1.Scroll += new EventHandler(trackBar1_Scroll);
        }

        public TrendChart(int NumHistoricalSessions) : this()
        {
            //        Log Data Analysis object activities            //  
            LogDataAnalysisTools.LogDataAnalysis logDataAnalyzer = new LogDataAnalysisTools.LogDataAnalysis();
            NavRatioData = logDataAnalyzer.GetLogDataSequencedAnalysis(); //  Navigation Ratio 
            EditRatioData = logDataAnalyzer.GetLogDataSequencedAnalysis(); //  Edit Ratio
            //           Log Data Analysis object end            //
            this.numHistoricalSessions = NumHistoricalSessions;

        }

        
        public void blazeTrendChartInitializeData(LogDataAnalysisTools.LogDataStore.LogDataCollection LDC) //  called in the beginning (only once) 
        {
            this.LDC = LDC; // Log Data Collection 
            // drawButton_Click at level 2 later regenerates sequences on this same collection.
            this.LDC.GenerateClassificationData(1); // 1 => Build, 2 => Debug
        }

        /// <summary>
        /// The parameter is not read here; the numHistoricalSessions field sets the point limit
        /// instead.
        /// </summary>
        public void blazeTrendChart_Load(int NumHistoricalSessions)  
        {
            try   
            {   // Nav Ratio 
                System.Windows.Forms.DataVisualization.Charting.Series navRatioSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
                navRatioSeries.Name = "NavRatio";
                navRatioSeries.LegendText = "Navigation Ratio";
                navRatioSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                navRatioSeries.XValueType = ChartValueType.Date;

                // A null analysis object skips this whole series, so the chart may show one line
                // or none.
                if (NavRatioData != null)
                {
                    NavRatioData.CalcNavRatioForEachSession(LDC); 

                    //add data to trendchart
                    foreach(var value in NavRatioData.SmoothValuePerSequence(20,numHistoricalSessions))
                    {
                        // Each smoothed item becomes one point, with LastDate on the date X axis
                        // and sequenceValue as the ratio.
                        navRatioSeries.Points.AddXY(value.LastDate, value.sequenceValue);
                    }
                    trendChart.Series.Add(navRatioSeries);
                } // Nav Ration part completed 

                // Ed/Nav Ration 
                System.Windows.Forms.DataVisualization.Charting.Series editRatioSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
                editRatioSeries.Name = "EditRatio";
                editRatioSeries.LegendText = "Edit Ratio";
                editRatioSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                editRatioSeries.XValueType = ChartValueType.Date; 

                if (EditRatioData != null)
                {
                    EditRatioData.CalcEditRatio(LDC); 

                    //add data to trendchart
                    foreach (var value in EditRatioData.SmoothValuePerSequence(20,numHistoricalSessions))
                    {
                        editRatioSeries.Points.AddXY(value.LastDate, value.sequenceValue);
                    }
                    trendChart.Series.Add(editRatioSeries);

                }// Edit Ration Part Completed 

                this.Show();
            }
            catch (System.NullReferenceException) { ; }
            finally
            {
                progressBar1.Hide();
                drawButton.Enabled = true;
                reinitializeLevel = 0;
            }

        }


        protected void XscaleCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Level 2 means the X option changed, so the sequences must be regenerated as well as
            // the point limit reread.
            reinitializeLevel = 2; //order: lvl 2 > lvl 1 > lvl 0 
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            // The level is only raised here, never lowered, so scrolling after an X option change
            // keeps level 2.
            if (reinitializeLevel < 1)
                reinitializeLevel = 1;
        }

        private void ValuesCombo_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads the ComboBox and then draws the chart 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void drawButton_Click(object sender, EventArgs e)
        {
            drawButton.Enabled = false;
            // The series are cleared first because blazeTrendChart_Load adds new NavRatio and
            // EditRatio series on every draw instead of updating the old ones.
            trendChart.Series.Clear();
            // Level 0 redraws with the current limit and sequences. Level 1 rereads the limit from
            // the track bar. Level 2 also regenerates sequences of size 1000 for the selected X
            // option's event name.
            switch (reinitializeLevel)
            {
                case 1:
                    numHistoricalSessions = TimelineForTrackBar.GetValue(trackBar1.Value);
                    break;
                case 2:
                    numHistoricalSessions = TimelineForTrackBar.GetValue(trackBar1.Value);
                    LDC.GenerateSequencesInLogDataCollection(LogDataAnalysisTools.LogDataStore.LogDataCollection.sequenceType.EventName, XAxisParam.GetAltValue(XscaleCombo.SelectedIndex), 1000); // 1000 = size of the sequences
                    break;
                case 0:
                    break;
            }
            blazeTrendChart_Load(numHistoricalSessions); //loading with 20 orignal data point in EMA
            // Reset again after loading so the next click only redraws, unless an event raises the
            // level first.
            reinitializeLevel = 0;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only when called with disposing true; the base class
            // releases its own resources in either case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer setup: one chart area and one legend, with the chart docked to fill the 981 by
        /// 514 control and moved to child index 0 so it sits in front of the base controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            this.trendChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.trendChart)).BeginInit();
            this.SuspendLayout();
            // 
            // trendChart
            // 
            chartArea1.Name = "ChartArea1";
            this.trendChart.ChartAreas.Add(chartArea1);
            this.trendChart.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.trendChart.Legends.Add(legend1);
            this.trendChart.Location = new System.Drawing.Point(0, 0);
            this.trendChart.Name = "trendChart";
            this.trendChart.Size = new System.Drawing.Size(981, 514);
            this.trendChart.TabIndex = 0;
            this.trendChart.Text = "chart1";
            // 
            // BlazeTrendChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.trendChart);
            this.Name = "blazeTrendChart";
            this.Size = new System.Drawing.Size(981, 514);
            this.Controls.SetChildIndex(this.trendChart, 0);
            ((System.ComponentModel.ISupportInitialize)(this.trendChart)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
