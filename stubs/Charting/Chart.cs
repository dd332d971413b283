// Stand-in for the .NET chart control System.Windows.Forms.DataVisualization.Charting:
// only the members Oven Commander calls, drawn plainly with GDI+.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartElementType { DataPoint }

    public enum SeriesChartType { FastLine, Point }

    public enum ChartValueType { Time }

    /// <summary>A collection of the chart's that can hold back its repaints.</summary>
    public abstract class UpdatableCollection
    {
        protected readonly Chart chart;
        private int suspendCount;

        internal UpdatableCollection(Chart chart)
        {
            this.chart = chart;
        }

        internal bool IsSuspended { get { return suspendCount > 0; } }

        /// <summary>No repaint is asked for until the matching ResumeUpdates.</summary>
        public void SuspendUpdates()
        {
            suspendCount++;
        }

        public void ResumeUpdates()
        {
            if (suspendCount > 0)
                suspendCount--;
            chart.Repaint();
        }
    }

    /// <summary>What HitTest found: the series and the index of the point ending the hit segment.</summary>
    public class HitTestResult
    {
        internal HitTestResult(Series series, int pointIndex)
        {
            Series = series;
            PointIndex = pointIndex;
        }

        public Series Series { get; private set; }
        public int PointIndex { get; private set; }
    }

    /// <summary>
    /// A double-buffered control that draws its enabled series as lines (or dots) in the first
    /// chart area's plot rectangle, plus the visible annotations.
    /// </summary>
    public class Chart : Control
    {
        // Fixed margins between the client area and the plot area.
        internal const int MarginLeft = 50, MarginTop = 10, MarginRight = 10, MarginBottom = 20;
        // A segment counts as hit when the pointer is at most this many pixels away.
        private const double HitDistance = 4.0;

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
                     | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Series = new SeriesCollection(this);
            ChartAreas = new ChartAreaCollection(this);
            Annotations = new AnnotationCollection(this);
        }

        public SeriesCollection Series { get; private set; }
        public ChartAreaCollection ChartAreas { get; private set; }
        public AnnotationCollection Annotations { get; private set; }

        /// <summary>The client area less the fixed margins, at least one pixel each way.</summary>
        internal Rectangle PlotArea
        {
            get
            {
                Size size = ClientSize;
                return new Rectangle(MarginLeft, MarginTop,
                    Math.Max(1, size.Width - MarginLeft - MarginRight),
                    Math.Max(1, size.Height - MarginTop - MarginBottom));
            }
        }

        /// <summary>Asks for a repaint unless the series or annotations are suspended.</summary>
        internal void Repaint()
        {
            if (!Series.IsSuspended && !Annotations.IsSuspended)
                Invalidate();
        }

        /// <summary>
        /// Only ChartElementType.DataPoint is known. Looks from the last enabled series to the
        /// first, and in a series for the first segment (point i-1 to point i) within 4 pixels.
        /// </summary>
        public HitTestResult HitTest(int x, int y, ChartElementType requestedElement)
        {
            if (ChartAreas.Count == 0)
                return new HitTestResult(null, -1);
            Axis axisX = ChartAreas[0].AxisX;
            Axis axisY = ChartAreas[0].AxisY;

            for (int s = Series.Items.Count - 1; s >= 0; s--)
            {
                Series series = Series.Items[s];
                if (!series.Enabled)
                    continue;
                DataPointCollection points = series.Points;
                for (int i = 1; i < points.Count; i++)
                {
                    DataPoint a = points[i - 1];
                    DataPoint b = points[i];
                    if (a.IsEmpty || b.IsEmpty)
                        continue;
                    double distance = DistanceToSegment(x, y,
                        axisX.ValueToPixelPosition(a.XValue), axisY.ValueToPixelPosition(a.YValues[0]),
                        axisX.ValueToPixelPosition(b.XValue), axisY.ValueToPixelPosition(b.YValues[0]));
                    if (distance <= HitDistance)
                        return new HitTestResult(series, i);
                }
            }
            return new HitTestResult(null, -1);
        }

        private static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
        {
            double dx = bx - ax, dy = by - ay;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared > 0 ? ((px - ax) * dx + (py - ay) * dy) / lengthSquared : 0;
            t = Math.Max(0, Math.Min(1, t));
            double cx = ax + t * dx - px, cy = ay + t * dy - py;
            return Math.Sqrt(cx * cx + cy * cy);
        }

        /// <summary>A point takes part in drawing and scaling when it is not empty and not NaN.</summary>
        internal static bool IsUsable(DataPoint point)
        {
            return !point.IsEmpty && !double.IsNaN(point.XValue) && !double.IsNaN(point.YValues[0]);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.White);
            Rectangle plot = PlotArea;

            if (ChartAreas.Count > 0)
            {
                Axis axisX = ChartAreas[0].AxisX;
                Axis axisY = ChartAreas[0].AxisY;

                g.SetClip(plot);
                foreach (Series series in Series.Items)
                {
                    if (series.Enabled)
                        DrawSeries(g, series, axisX, axisY);
                }
                g.ResetClip();

                // The Y range at the axis ends, right-aligned against the plot's left edge.
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Far })
                {
                    float labelX = plot.Left - 4;
                    g.DrawString(axisY.Maximum.ToString("0"), Font, Brushes.Black, labelX, plot.Top, format);
                    g.DrawString(axisY.Minimum.ToString("0"), Font, Brushes.Black,
                        labelX, plot.Bottom - Font.Height, format);
                }

                foreach (Annotation annotation in Annotations.Items)
                {
                    DataPoint anchor = annotation.AnchorDataPoint;
                    if (!annotation.Visible || anchor == null || !IsUsable(anchor))
                        continue;
                    float ax = (float)axisX.ValueToPixelPosition(anchor.XValue);
                    float ay = (float)axisY.ValueToPixelPosition(anchor.YValues[0]);
                    using (Brush brush = new SolidBrush(annotation.ForeColor))
                        g.DrawString(annotation.Text ?? "", annotation.Font, brush, ax + 3, ay - annotation.Font.Height - 3);
                }
            }

            g.DrawRectangle(Pens.Black, plot);
            base.OnPaint(e);
        }

        /// <summary>A line through runs of usable points (an unusable point breaks the line), or dots.</summary>
        private static void DrawSeries(Graphics g, Series series, Axis axisX, Axis axisY)
        {
            DataPointCollection points = series.Points;
            using (Pen pen = new Pen(series.Color, Math.Max(1, series.BorderWidth)))
            using (Brush brush = new SolidBrush(series.Color))
            {
                PointF previous = PointF.Empty;
                bool hasPrevious = false;
                for (int i = 0; i < points.Count; i++)
                {
                    DataPoint point = points[i];
                    if (!IsUsable(point))
                    {
                        hasPrevious = false;
                        continue;
                    }
                    PointF current = new PointF((float)axisX.ValueToPixelPosition(point.XValue),
                                                (float)axisY.ValueToPixelPosition(point.YValues[0]));
                    if (series.ChartType == SeriesChartType.Point)
                        g.FillEllipse(brush, current.X - 2, current.Y - 2, 4, 4);
                    else if (hasPrevious)
                        g.DrawLine(pen, previous, current);
                    previous = current;
                    hasPrevious = true;
                }
            }
        }
    }
}
