/*
 * Shows one or two sets of labelled values as 3D pie charts in a window. A doughnut series fills
 * the whole chart, and a pie series sits in a smaller transparent area centred inside it. The
 * constructor stores the arrays and the mode, and the data is bound only when the form loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Drawing2D;


namespace TopUserCharts
{
    public class PieChart : Form
    {


        private enum GraphType
        {
            PieSingle,
            PieDouble
        }

        private IContainer components;
        private Chart MyChart;

        private double[] endpointValues;
        private string[] addressValues;
        private double[] endpointValues2;
        private string[] addressValues2;
        private GraphType graphType;

        public PieChart(double[] inYValues, string[] inXValues)
        {

            endpointValues = inYValues;
            addressValues = inXValues;

            graphType = GraphType.PieSingle;
            InitializeComponent();


        }

        /// <summary>
        /// The second pair feeds the outer doughnut and the first pair feeds the inner pie.
        /// </summary>
        public PieChart(double[] inYValues, string[] inXValues, double[] inYValues2, string[] inXValues2)
        {

            endpointValues = inYValues;
            addressValues = inXValues;
            endpointValues2 = inYValues2;
            addressValues2 = inXValues2;

            graphType = GraphType.PieDouble;
            InitializeComponent();


        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ChartArea outerArea = new ChartArea();
            ChartArea innerArea = new ChartArea();
            Legend legend = new Legend();
            Series outerSeries = new Series();
            Series innerSeries = new Series();
            this.MyChart = new Chart();
            ((ISupportInitialize)(this.MyChart)).BeginInit();
            this.SuspendLayout();
            //
            // MyChart
            //
            outerArea.Area3DStyle.Enable3D = true;
            outerArea.AxisX.Interval = 1D;
            outerArea.Name = "ChartArea1";
            outerArea.Position.Auto = false;
            outerArea.Position.Height = 100F;
            outerArea.Position.Width = 100F;
            innerArea.Area3DStyle.Enable3D = true;
            innerArea.Area3DStyle.Inclination = 20;
            innerArea.BackColor = Color.Transparent;
            innerArea.Name = "ChartArea2";
            innerArea.Position.Auto = false;
            innerArea.Position.Height = 56F;
            innerArea.Position.Width = 56F;
            innerArea.Position.X = 22F;
            innerArea.Position.Y = 22F;
            this.MyChart.ChartAreas.Add(outerArea);
            this.MyChart.ChartAreas.Add(innerArea);
            this.MyChart.Dock = DockStyle.Fill;
            legend.Enabled = false;
            legend.Name = "Legend1";
            this.MyChart.Legends.Add(legend);
            this.MyChart.Location = new Point(0, 0);
            this.MyChart.Name = "MyChart";
            outerSeries.ChartArea = "ChartArea1";
            outerSeries.ChartType = SeriesChartType.Doughnut;
            outerSeries.Legend = "Legend1";
            outerSeries.Name = "Series1";
            innerSeries.ChartArea = "ChartArea2";
            innerSeries.ChartType = SeriesChartType.Pie;
            innerSeries.Legend = "Legend1";
            innerSeries.Name = "Series2";
            this.MyChart.Series.Add(outerSeries);
            this.MyChart.Series.Add(innerSeries);
            this.MyChart.Size = new Size(638, 410);
            this.MyChart.TabIndex = 0;
            this.MyChart.Text = "chart1";
            //
            // PieChart
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(638, 410);
            this.Controls.Add(this.MyChart);
            this.Name = "PieChart";
            this.Text = "GraphForm";
            this.Load += new EventHandler(this.GraphForm_Load);
            ((ISupportInitialize)(this.MyChart)).EndInit();
            this.ResumeLayout(false);
        }

        private void GraphForm_Load(object sender, EventArgs e)
        {

            if (graphType == GraphType.PieDouble)
            {

                // A 45 percent radius leaves a hole for the inner area, which is 56 percent wide
                // and starts at 22, so 22 + 56 + 22 = 100 centres it.
                MyChart.Series["Series1"]["DoughnutRadius"] = "45";
                MyChart.Series["Series1"].Points.DataBindXY(addressValues2, endpointValues2);
                MyChart.Series["Series2"].Points.DataBindXY(addressValues, endpointValues);

            }
            else
            {

                MyChart.Series["Series1"].Points.DataBindXY(addressValues, endpointValues);
                // Radius 99 almost closes the hole, so the lone doughnut looks like a full pie
                // while Series2 stays empty.
                MyChart.Series["Series1"]["DoughnutRadius"] = "99";

            }
        }
    }
}
