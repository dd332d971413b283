// Stand-in for the .NET chart control System.Windows.Forms.DataVisualization.Charting:
// only the members Oven Commander calls, drawn plainly with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class ChartAreaCollection
    {
        private readonly Chart chart;
        private readonly List<ChartArea> items = new List<ChartArea>();

        internal ChartAreaCollection(Chart chart)
        {
            this.chart = chart;
        }

        internal int Count { get { return items.Count; } }

        public ChartArea this[int index] { get { return items[index]; } }

        public void Add(ChartArea area)
        {
            items.Add(area);
            area.Chart = chart;
        }
    }

    public class ChartArea
    {
        public ChartArea()
        {
            AxisX = new Axis(this, false);
            AxisY = new Axis(this, true);
        }

        /// <summary>The chart this area was added to, null while it is on none.</summary>
        internal Chart Chart { get; set; }

        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }

        /// <summary>
        /// Sets both axis ranges from the usable points of the chart's enabled series: no points
        /// give 0..1, a single value is widened by 1 on each side; the vertical range keeps 5 % of
        /// its span free above and below, so no line lies on the frame. Then repaints.
        /// </summary>
        public void RecalculateAxesScale()
        {
            double minX = double.PositiveInfinity, maxX = double.NegativeInfinity;
            double minY = double.PositiveInfinity, maxY = double.NegativeInfinity;
            if (Chart != null)
            {
                foreach (Series series in Chart.Series.Items)
                {
                    if (!series.Enabled)
                        continue;
                    foreach (DataPoint point in series.Points)
                    {
                        if (!Chart.IsUsable(point))
                            continue;
                        minX = Math.Min(minX, point.XValue);
                        maxX = Math.Max(maxX, point.XValue);
                        minY = Math.Min(minY, point.YValues[0]);
                        maxY = Math.Max(maxY, point.YValues[0]);
                    }
                }
            }
            AxisX.SetRange(minX, maxX);
            double marginY = (maxY - minY) * 0.05;
            AxisY.SetRange(minY - marginY, maxY + marginY);
            if (Chart != null)
                Chart.Repaint();
        }
    }

    /// <summary>
    /// A linear axis over the chart's plot area. X grows rightwards; Y grows upwards, so a
    /// larger value sits at a smaller pixel y.
    /// </summary>
    public class Axis
    {
        private readonly ChartArea area;
        private readonly bool vertical;

        internal Axis(ChartArea area, bool vertical)
        {
            this.area = area;
            this.vertical = vertical;
            Minimum = 0;
            Maximum = 1;
        }

        internal double Minimum { get; private set; }
        internal double Maximum { get; private set; }

        internal void SetRange(double min, double max)
        {
            if (min > max)
            {
                min = 0;
                max = 1;
            }
            else if (min == max)
            {
                min -= 1;
                max += 1;
            }
            Minimum = min;
            Maximum = max;
        }

        private Rectangle Plot
        {
            get { return area.Chart != null ? area.Chart.PlotArea : new Rectangle(Chart.MarginLeft, Chart.MarginTop, 1, 1); }
        }

        public double ValueToPixelPosition(double axisValue)
        {
            Rectangle plot = Plot;
            double fraction = (axisValue - Minimum) / (Maximum - Minimum);
            return vertical ? plot.Bottom - fraction * plot.Height : plot.Left + fraction * plot.Width;
        }

        public double PixelPositionToValue(double position)
        {
            Rectangle plot = Plot;
            double fraction = vertical ? (plot.Bottom - position) / plot.Height : (position - plot.Left) / plot.Width;
            return Minimum + fraction * (Maximum - Minimum);
        }
    }
}
