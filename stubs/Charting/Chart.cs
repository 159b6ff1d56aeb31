// Stand-in for the chart control (System.Windows.Forms.DataVisualization.Charting), whose Mono build is an
// empty shell that throws in Chart.BeginInit. It holds only what TopUserCharts.PieChart uses and paints each
// Pie or Doughnut series flat in its chart area: slices in proportion to the bound values, labelled with the
// x values. The 3-D settings, the axis interval and the legends are taken and not drawn.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Pie, Doughnut }

    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] palette =
        {
            Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple,
            Color.SandyBrown, Color.Orchid, Color.Gray, Color.YellowGreen, Color.CadetBlue
        };

        public Chart()
        {
            ChartAreas = new List<ChartArea>();
            Legends = new List<Legend>();
            Series = new SeriesCollection();
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public List<ChartArea> ChartAreas { get; private set; }

        public List<Legend> Legends { get; private set; }

        public SeriesCollection Series { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            foreach (Series series in Series)
            {
                ChartArea area = ChartAreas.Find(a => a.Name == series.ChartArea);
                ElementPosition position = area.Position;
                RectangleF bounds = position.Auto ? (RectangleF)ClientRectangle
                    : new RectangleF(Width * position.X / 100, Height * position.Y / 100, Width * position.Width / 100, Height * position.Height / 100);
                float radius = Math.Min(bounds.Width, bounds.Height) / 2 - 4;
                PointF center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                float hole = series.ChartType == SeriesChartType.Doughnut && series["DoughnutRadius"] != null
                    ? radius * float.Parse(series["DoughnutRadius"], Globalization.CultureInfo.InvariantCulture) / 100 : 0;
                double total = series.Points.Sum(p => p.YValue);
                if (radius <= 0 || total <= 0)
                {
                    continue;
                }

                float start = -90;
                for (int i = 0; i < series.Points.Count; i++)
                {
                    float sweep = (float)(360 * series.Points[i].YValue / total);
                    using (Brush brush = new SolidBrush(palette[i % palette.Length]))
                    {
                        e.Graphics.FillPie(brush, center.X - radius, center.Y - radius, 2 * radius, 2 * radius, start, sweep);
                    }
                    e.Graphics.DrawPie(Pens.White, center.X - radius, center.Y - radius, 2 * radius, 2 * radius, start, sweep);
                    start += sweep;
                }
                using (Brush brush = new SolidBrush(BackColor))
                {
                    e.Graphics.FillEllipse(brush, center.X - hole, center.Y - hole, 2 * hole, 2 * hole);
                }

                // Labels go half way across the slice, outside the hole.
                start = -90;
                foreach (DataPoint point in series.Points)
                {
                    float sweep = (float)(360 * point.YValue / total);
                    double angle = (start + sweep / 2) * Math.PI / 180;
                    float distance = (radius + hole) / 2;
                    string label = point.AxisLabel ?? "";
                    SizeF size = e.Graphics.MeasureString(label, Font);
                    if (sweep > 0)
                    {
                        e.Graphics.DrawString(label, Font, Brushes.Black,
                            center.X + distance * (float)Math.Cos(angle) - size.Width / 2, center.Y + distance * (float)Math.Sin(angle) - size.Height / 2);
                    }
                    start += sweep;
                }
            }
        }
    }

    public class ChartArea
    {
        public ChartArea()
        {
            Area3DStyle = new ChartArea3DStyle();
            AxisX = new Axis();
            Position = new ElementPosition();
        }

        public string Name { get; set; }

        public Color BackColor { get; set; }

        public ChartArea3DStyle Area3DStyle { get; private set; }

        public Axis AxisX { get; private set; }

        public ElementPosition Position { get; private set; }
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }

        public int Inclination { get; set; }
    }

    public class Axis
    {
        public double Interval { get; set; }
    }

    /// <summary>
    /// A rectangle in percent of the chart; Auto fills the whole chart.
    /// </summary>
    public class ElementPosition
    {
        public ElementPosition()
        {
            Auto = true;
        }

        public bool Auto { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }
    }

    public class Series
    {
        private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

        public Series()
        {
            Points = new DataPointCollection();
        }

        public string Name { get; set; }

        public string ChartArea { get; set; }

        public SeriesChartType ChartType { get; set; }

        public string Legend { get; set; }

        public DataPointCollection Points { get; private set; }

        public string this[string name]
        {
            get
            {
                string value;
                return customProperties.TryGetValue(name, out value) ? value : null;
            }
            set { customProperties[name] = value; }
        }
    }

    public class SeriesCollection : List<Series>
    {
        public Series this[string name]
        {
            get { return Find(s => s.Name == name); }
        }
    }

    public class DataPoint
    {
        public string AxisLabel { get; set; }

        public double YValue { get; set; }
    }

    public class DataPointCollection : List<DataPoint>
    {
        public void DataBindXY(IEnumerable<string> xValue, IEnumerable<double> yValues)
        {
            Clear();
            AddRange(xValue.Zip(yValues, (x, y) => new DataPoint { AxisLabel = x, YValue = y }));
        }
    }
}
