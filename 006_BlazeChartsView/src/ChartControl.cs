using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Blaze.Charts.View
{
    /// <summary>
    /// Base of the charts: a row of controls above the chart (grouping, values, history length,
    /// the draw button). The derived chart fills in the texts and options.
    /// </summary>
    public class ChartControl : UserControl
    {
        protected Label XscaleComboLabel = new Label();
        protected ComboBox XscaleCombo = new ComboBox();
        protected Label YValuesComboLabel = new Label();
        protected ComboBox YValuesCombo = new ComboBox();
        protected Label TrackBarLabel = new Label();
        protected TrackBar trackBar1 = new TrackBar();
        protected Button drawButton = new Button();
        protected ProgressBar progressBar1 = new ProgressBar();

        protected AxisParameters XAxisParam = new AxisParameters();
        protected AxisParameters YAxisParam = new AxisParameters();
        protected TimeLineValue TimelineForTrackBar = new TimeLineValue();

        // 0: redraw only, 1: reread the history length, 2: also regroup the sequences
        protected int reinitializeLevel = 0;

        private Label trackBarTagLabel = new Label();
        private Panel chartPanel = new Panel();
        private string[] trackBarTags = new string[0];

        public ChartControl()
        {
            FlowLayoutPanel controlPanel = new FlowLayoutPanel();
            controlPanel.Dock = DockStyle.Top;
            controlPanel.AutoSize = true;
            XscaleComboLabel.AutoSize = true;
            YValuesComboLabel.AutoSize = true;
            TrackBarLabel.AutoSize = true;
            trackBarTagLabel.AutoSize = true;
            XscaleCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            YValuesCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            trackBar1.Minimum = 0;
            trackBar1.TickStyle = TickStyle.BottomRight;
            drawButton.Text = "Draw";
            controlPanel.Controls.AddRange(new Control[] { XscaleComboLabel, XscaleCombo, YValuesComboLabel, YValuesCombo,
                TrackBarLabel, trackBar1, trackBarTagLabel, drawButton, progressBar1 });
            chartPanel.Dock = DockStyle.Fill;
            this.Controls.Add(chartPanel);
            this.Controls.Add(controlPanel);
            trackBar1.ValueChanged += (sender, e) => ShowTrackBarTag();
            UpdateTBLabels(TimelineForTrackBar.GetTags());
        }

        /// <summary>
        /// Moves the chart into the area below the control row.
        /// </summary>
        protected void AddChartToControl(Chart chart)
        {
            chart.Dock = DockStyle.Fill;
            chartPanel.Controls.Add(chart);
        }

        /// <summary>
        /// Sets the tags naming the track bar positions; the one at the current position is shown.
        /// </summary>
        protected void UpdateTBLabels(string[] tags)
        {
            trackBarTags = tags ?? new string[0];
            ShowTrackBarTag();
        }

        private void ShowTrackBarTag()
        {
            trackBarTagLabel.Text = (trackBar1.Value < trackBarTags.Length) ? trackBarTags[trackBar1.Value] : "";
        }
    }
}
