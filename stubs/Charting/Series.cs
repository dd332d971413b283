// Stand-in for the .NET chart control System.Windows.Forms.DataVisualization.Charting:
// only the members Oven Commander calls, drawn plainly with GDI+.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>The chart's series, in drawing order. Adding one links it to the chart.</summary>
    public class SeriesCollection : UpdatableCollection, IEnumerable<Series>
    {
        internal readonly List<Series> Items = new List<Series>();

        internal SeriesCollection(Chart chart) : base(chart)
        {
        }

        public Series this[int index] { get { return Items[index]; } }

        public void Add(Series series)
        {
            Items.Add(series);
            series.Chart = chart;
            chart.Repaint();
        }

        public bool Remove(Series series)
        {
            if (!Items.Remove(series))
                return false;
            series.Chart = null;
            chart.Repaint();
            return true;
        }

        public IEnumerator<Series> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Series
    {
        public Series() : this("") { }

        public Series(string name)
        {
            Name = name;
            Enabled = true;
            YValuesPerPoint = 1;
            BorderWidth = 1;
            Color = Color.Black;
            IsVisibleInLegend = true;
            Points = new DataPointCollection(this);
        }

        /// <summary>The chart this series was added to, null while it is on none.</summary>
        internal Chart Chart { get; set; }

        public string Name { get; set; }
        public string LegendText { get; set; }
        public object Tag { get; set; }
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public bool Enabled { get; set; }
        public bool IsXValueIndexed { get; set; }
        public int YValuesPerPoint { get; set; }
        public int BorderWidth { get; set; }
        public Color Color { get; set; }
        public bool IsVisibleInLegend { get; set; }
        public DataPointCollection Points { get; private set; }

        internal void Repaint()
        {
            if (Chart != null)
                Chart.Repaint();
        }
    }

    /// <summary>The points of one series, in the order they were added.</summary>
    public class DataPointCollection : IEnumerable<DataPoint>
    {
        private readonly Series series;
        private readonly List<DataPoint> items = new List<DataPoint>();

        internal DataPointCollection(Series series)
        {
            this.series = series;
        }

        public int Count { get { return items.Count; } }

        public DataPoint this[int index] { get { return items[index]; } }

        /// <summary>A DateTime x is stored as its OLE date; other values go through Convert.ToDouble.</summary>
        public int AddXY(object xValue, object yValue)
        {
            items.Add(new DataPoint(series, ToDouble(xValue), ToDouble(yValue)));
            series.Repaint();
            return items.Count - 1;
        }

        public void Clear()
        {
            items.Clear();
            series.Repaint();
        }

        public int IndexOf(DataPoint point)
        {
            return items.IndexOf(point);
        }

        /// <summary>The first non-empty point with the least Y value, or null.</summary>
        public DataPoint FindMinByValue()
        {
            return FindBy(-1);
        }

        /// <summary>The first non-empty point with the greatest Y value, or null.</summary>
        public DataPoint FindMaxByValue()
        {
            return FindBy(1);
        }

        // sign -1 looks for the least value, +1 for the greatest; strict comparison keeps the first.
        private DataPoint FindBy(int sign)
        {
            DataPoint found = null;
            foreach (DataPoint point in items)
            {
                if (point.IsEmpty)
                    continue;
                if (found == null || sign * point.YValues[0].CompareTo(found.YValues[0]) > 0)
                    found = point;
            }
            return found;
        }

        internal static double ToDouble(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToOADate();
            return Convert.ToDouble(value);
        }

        public IEnumerator<DataPoint> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DataPoint
    {
        private readonly Series series;
        private double xValue;

        internal DataPoint(Series series, double xValue, double yValue)
        {
            this.series = series;
            this.xValue = xValue;
            YValues = new double[] { yValue };
        }

        public double XValue
        {
            get { return xValue; }
            set
            {
                xValue = value;
                series.Repaint();
            }
        }

        public double[] YValues { get; set; }

        /// <summary>An empty point is not drawn and leaves a gap in its line.</summary>
        public bool IsEmpty { get; set; }

        /// <summary>The colour of the series this point belongs to.</summary>
        public Color Color { get { return series.Color; } }

        public void SetValueY(params object[] yValue)
        {
            double[] values = new double[yValue.Length];
            for (int i = 0; i < yValue.Length; i++)
                values[i] = DataPointCollection.ToDouble(yValue[i]);
            YValues = values;
            series.Repaint();
        }
    }
}
