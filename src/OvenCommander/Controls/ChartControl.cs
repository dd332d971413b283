/*
 * Keeps the live temperature plot. Each addData call appends one timestamped sample to every
 * channel in both units, and clearData empties every series. Each raises its own event so other
 * controls can follow. setTemperatureUnit only switches which set of series is enabled, so a
 * change of unit never recomputes or loses data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using OvenCommander.Tools;

namespace OvenCommander.Controls
{
    /// <summary>
    /// The live chart: one series per channel in °C (CSeries) and its twin in °F (FSeries), of
    /// which the chosen unit's are shown. Both hold the same X values, so one index means the same
    /// sample in both units.
    /// </summary>
    public class ChartControl : UserControl
    {
        /// <summary>
        /// Carries the X value (time) of the sample just added.
        /// </summary>
        public class DataChangedEventArgs : EventArgs
        {
            public DateTime time_;

            public DataChangedEventArgs(DateTime aTime)
            {
                time_ = aTime;
            }
        }

        public event EventHandler<DataChangedEventArgs> onDataChanged;
        public event EventHandler onAllDataChanged;

        public Chart chart1 = new Chart();
        /// <summary>
        /// Order matches CHANNEL_NAMES, and addData reads aValues by the same index.
        /// </summary>
        public List<Series> CSeries = new List<Series>();
        private List<Series> FSeries = new List<Series>();

        /// <summary>
        /// Channel order fixes each channel's index in aValues; its length, 4, is the series count
        /// MainForm passes to the data collector.
        /// </summary>
        private static readonly string[] CHANNEL_NAMES = { "Front heater", "Rear heater", "TC-T", "TC-B" };
        private static readonly Color[] CHANNEL_COLORS = { Color.Blue, Color.Red, Color.Green, Color.Orange };

        public ChartControl()
        {
            chart1.Dock = DockStyle.Fill;
            chart1.ChartAreas.Add(new ChartArea());
            Controls.Add(chart1);

            // Builds the four °C series first, then the four °F series. The "C " / "F " prefix
            // keeps the series names unique within the chart, while LegendText shows the plain
            // channel name.
            foreach (List<Series> list in new[] { CSeries, FSeries })
            {
                for (int i = 0; i < CHANNEL_NAMES.Length; i++)
                {
                    Series series = new Series((list == CSeries ? "C " : "F ") + CHANNEL_NAMES[i]);
                    series.LegendText = CHANNEL_NAMES[i];
                    series.ChartType = SeriesChartType.FastLine;
                    series.XValueType = ChartValueType.Time;
                    series.Color = CHANNEL_COLORS[i];
                    series.BorderWidth = 2;
                    list.Add(series);
                    chart1.Series.Add(series);
                }
            }
            // Starts with only the Celsius set enabled.
            setTemperatureUnit(Temperature.Unit.Celsius);
        }

        public int getSeriesCount()
        {
            return CSeries.Count;
        }

        public Color getSeriesColor(int aIndex)
        {
            return CSeries[aIndex].Color;
        }

        /// <summary>
        /// Adds one sample, a °C value per channel; NaN (an open thermocouple) becomes an empty
        /// point.
        /// </summary>
        public void addData(DateTime aTime, double[] aValues)
        {
            // aValues must hold at least CSeries.Count (4) values, or indexing throws.
            for (int i = 0; i < CSeries.Count; i++)
            {
                // The index returned for the °C point is reused for the °F point; this holds
                // because both lists always gain and lose points together here.
                int index = CSeries[i].Points.AddXY(aTime, aValues[i]);
                FSeries[i].Points.AddXY(aTime, Temperature.convertToFahrenheit(aValues[i]));
                // The chained assignment flags the point in both units, so a gap shows whichever
                // unit is enabled.
                CSeries[i].Points[index].IsEmpty = FSeries[i].Points[index].IsEmpty = double.IsNaN(aValues[i]);
            }
            // Rescales the axes so the new point falls inside the shown range.
            chart1.ChartAreas[0].RecalculateAxesScale();
            if (onDataChanged != null)
                onDataChanged(this, new DataChangedEventArgs(aTime));
        }

        public void clearData()
        {
            foreach (Series series in CSeries)
                series.Points.Clear();
            foreach (Series series in FSeries)
                series.Points.Clear();
            chart1.ChartAreas[0].RecalculateAxesScale();
            if (onAllDataChanged != null)
                onAllDataChanged(this, new EventArgs());
        }

        public void setTemperatureUnit(Temperature.Unit aUnit)
        {
            foreach (Series series in CSeries)
                series.Enabled = aUnit == Temperature.Unit.Celsius;
            foreach (Series series in FSeries)
                series.Enabled = aUnit == Temperature.Unit.Fahrenheit;
            // Rescales for the newly enabled set, since the same sample sits at different heights
            // in each unit (200 °C is 392 °F).
            chart1.ChartAreas[0].RecalculateAxesScale();
        }
    }
}
