/*
 * Shows, for each series of an assigned chart, the lowest and highest temperature and the lowest
 * and highest slope dT, and can place callout markers on the chart at those points. assignChart
 * builds one row of value labels per series, recreates the callouts and subscribes to the chart's
 * change events. A full change recomputes every extreme by scanning all points, while a
 * single-sample change only compares the point at a time-derived index against the stored
 * extremes. The extremes live in four LocalDataPoint arrays that the control and its
 * AnnotationGroup share by reference, so replacing an element is seen by both. Hovering a value
 * label looks up its callout in a label-to-callout table and highlights it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using OvenCommander.Tools;

namespace OvenCommander.Controls
{
    public class MinMaxControl
        : System.Windows.Forms.UserControl

    {
        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.Label label104;
        private System.Windows.Forms.Label label103;
        private System.Windows.Forms.Label label102;
        private System.Windows.Forms.Label label101;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label004;
        private System.Windows.Forms.Label label003;
        private System.Windows.Forms.Label label002;
        private System.Windows.Forms.Label label001;
        private System.Windows.Forms.Label Label014;
        private System.Windows.Forms.Label Label013;
        private System.Windows.Forms.Label Label012;
        private System.Windows.Forms.Label Label011;
		private System.Windows.Forms.GroupBox groupBox1;

		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label304;
        private System.Windows.Forms.Label label303;
        private System.Windows.Forms.Label label302;
        private System.Windows.Forms.Label label301;
        private System.Windows.Forms.Label label201;
        private System.Windows.Forms.Label label202;
        private System.Windows.Forms.Label label204;
        private System.Windows.Forms.Label label203;
        private System.Windows.Forms.CheckBox checkBox1;

		/// <summary>
		/// Row count of the table built at construction; after assignChart the row count follows
		/// the chart's series count instead.
		/// </summary>
		private const int MAX_SERIES_COUNT = 4;

		/// <summary>
		/// Per-row label arrays, all indexed by series position; the length of channelLebels is the
		/// channel count that every per-series loop uses.
		/// </summary>
		private Label[] channelLebels;
		private Label[] minTempLabels;
		private Label[] maxTempLabels;
		private Label[] mindTLabels;
		private Label[] maxdTLabels;

		/// <summary>
		/// Current extremes per series: index is the point position in that series, and a NaN value
		/// means nothing found yet. These array objects are handed to AnnotationGroup, so they are
		/// only ever replaced together with a new group.
		/// </summary>
		private LocalDataPoint[] minT;
		private LocalDataPoint[] maxT;
		private LocalDataPoint[] minDt;
		private LocalDataPoint[] maxDt;

		/// <summary>
		/// Owns the chart callouts and is rebuilt whenever the arrays above are.
		/// </summary>
		private AnnotationGroup annotationGroup;
		/// <summary>
		/// One decimal place; ToString uses the current culture's decimal separator.
		/// </summary>
		private const string TEMPERATURE_DISPLAY_FORMAT = "0.0";

		private ToolTip toolTip1_ = new ToolTip();
		private ChartControl chartControl_;

		private Temperature.Unit temperatureUnit_;

		/// <summary>
		/// Shown instead of a number whenever a value is NaN.
		/// </summary>
		private const string UNKNOWN_VALUE_TXT = "-.-";

		/// <summary>
		/// Maps each value label to its callout so the hover handlers can find it. Values are null
		/// until AnnotationGroup.init has created the callouts, so updateCollectionMap must run
		/// after that.
		/// </summary>
		private System.Collections.Hashtable collectionMap = new System.Collections.Hashtable();

		/// <summary>
		/// Binds the designer labels row by row, so row i is series i, then fills the extremes with
		/// empty points. No chart is assigned yet, so updateLimits returns at once and the table
		/// lookups yield null callouts, which the hover handlers ignore.
		/// </summary>
		public MinMaxControl()
		{
			InitializeComponent();

			this.channelLebels = new Label[MAX_SERIES_COUNT];
			this.minTempLabels = new Label[MAX_SERIES_COUNT];
			this.maxTempLabels = new Label[MAX_SERIES_COUNT];
			this.mindTLabels = new Label[MAX_SERIES_COUNT];
			this.maxdTLabels = new Label[MAX_SERIES_COUNT];

			this.minT = new LocalDataPoint[MAX_SERIES_COUNT];
			this.maxT = new LocalDataPoint[MAX_SERIES_COUNT];
			this.minDt = new LocalDataPoint[MAX_SERIES_COUNT];
			this.maxDt = new LocalDataPoint[MAX_SERIES_COUNT];

			this.channelLebels[0] = this.Label011;
			this.channelLebels[1] = this.Label012;
			this.channelLebels[2] = this.Label013;
			this.channelLebels[3] = this.Label014;
			
			this.minTempLabels[0] = this.label001;
			this.minTempLabels[1] = this.label002;
			this.minTempLabels[2] = this.label003;
			this.minTempLabels[3] = this.label004;
			
            this.maxTempLabels[0] = this.label101;
            this.maxTempLabels[1] = this.label102;
            this.maxTempLabels[2] = this.label103;
            this.maxTempLabels[3] = this.label104;
			
			this.mindTLabels[0] = this.label201;
            this.mindTLabels[1] = this.label202;
            this.mindTLabels[2] = this.label203;
            this.mindTLabels[3] = this.label204;
			
			this.maxdTLabels[0] = this.label301;
            this.maxdTLabels[1] = this.label302;
            this.maxdTLabels[2] = this.label303;
            this.maxdTLabels[3] = this.label304;

			// Created before initMinMax, because initMinMax reads the group's callout arrays to
			// fill collectionMap.
			this.annotationGroup = new AnnotationGroup(4, minT, maxT, minDt, maxDt);

			this.initMinMax();
			this.initToolTip();

			this.updateLimits();
			this.updateTemperatureUnit();
		}

		/// <summary>
		/// Puts a fresh empty LocalDataPoint in every slot and adds each value label with its
		/// callout to collectionMap. Hashtable.Add throws on a duplicate key, so this works only
		/// when the labels are new, as in the constructor and after createNewControls has replaced
		/// them.
		/// </summary>
		private void initMinMax()
		{
			for (int i = 0; i < this.minT.Count(); i++)
			{
				this.minT[i] = new LocalDataPoint();
				this.collectionMap.Add(this.minTempLabels[i], this.annotationGroup.aNminT[i]);
			}

			for (int i = 0; i < this.maxT.Count(); i++)
			{
				this.maxT[i] = new LocalDataPoint();
				this.collectionMap.Add(this.maxTempLabels[i], this.annotationGroup.aNmaxT[i]);
			}

			for (int i = 0; i < this.minDt.Count(); i++)
			{
				this.minDt[i] = new LocalDataPoint();
				this.collectionMap.Add(this.mindTLabels[i], this.annotationGroup.aNminDt[i]);
			}

			for (int i = 0; i < this.maxDt.Count(); i++)
			{
				this.maxDt[i] = new LocalDataPoint();
				this.collectionMap.Add(this.maxdTLabels[i], this.annotationGroup.aNmaxDt[i]);
			}
		}

		private void initToolTip()
		{
			this.toolTip1_.SetToolTip(this.checkBox1, "Show / hide the markers on the chart");
		}

		/// <summary>
		/// Rebuilds the label-to-callout table from scratch. This is needed after
		/// AnnotationGroup.init has replaced the callouts, since entries made earlier still hold
		/// the old or null ones.
		/// </summary>
		private void updateCollectionMap()
		{
			this.collectionMap.Clear();
			for (int i = 0; i < this.minTempLabels.Count(); i++)
			{
				this.collectionMap.Add(this.minTempLabels[i], this.annotationGroup.aNminT[i]);
			}

			for (int i = 0; i < this.maxTempLabels.Count(); i++)
			{
				this.collectionMap.Add(this.maxTempLabels[i], this.annotationGroup.aNmaxT[i]);
			}

			for (int i = 0; i < this.mindTLabels.Count(); i++)
			{
				this.collectionMap.Add(this.mindTLabels[i], this.annotationGroup.aNminDt[i]);
			}

			for (int i = 0; i < this.maxdTLabels.Count(); i++)
			{
				this.collectionMap.Add(this.maxdTLabels[i], this.annotationGroup.aNmaxDt[i]);
			}
		}

		/// <summary>
		/// Makes a right-aligned 40x16 value label and wires the hover handlers, which is how
		/// senderToAnnotation receives it; its text is later replaced by updateLabels.
		/// </summary>
		private Label createStdLabel(string aName, Point aPoint)
		{
			Label lLabel = new Label
			{
				Location = aPoint,
				Name = aName,
				Size = new System.Drawing.Size(40, 16),
				Text = "0,0",
				TextAlign = System.Drawing.ContentAlignment.MiddleRight
			};

			lLabel.MouseEnter += new EventHandler(labelxxx_MouseEnter);
			lLabel.MouseLeave += new EventHandler(labelxxx_MouseLeave);

			return lLabel;
		}

		/// <summary>
		/// Rows are 20 pixels apart starting at y=34, so row 2 sits at y=74. Channel labels get no
		/// hover handlers because they have no callout.
		/// </summary>
		private Label createChannelLabel(int aIndex)
		{
			Label lLabel = new Label
			{
				Location = new Point(13, 34 + aIndex * 20),
				Name = "channelLabel" + aIndex.ToString(),
				Size = new System.Drawing.Size(80, 16),
				Text = "0,0",
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft
			};

			return lLabel;
		}

		/// <summary>
		/// The four value columns sit at x=89, 154, 220 and 285; each create method differs only in
		/// its name prefix and column.
		/// </summary>
		private Label createMinLabel(int aIndex)
		{
			Label lLabel = this.createStdLabel("minLabel" + aIndex.ToString(), new Point(89, 34 + aIndex * 20));
			return lLabel;
		}

		private Label createMaxLabel(int aIndex)
		{
			Label lLabel = this.createStdLabel("maxLabel" + aIndex.ToString(), new Point(154, 34 + aIndex * 20));
			return lLabel;
		}

		private Label createMinDtLabel(int aIndex)
		{
			Label lLabel = this.createStdLabel("minDtLabel" + aIndex.ToString(), new Point(220, 34 + aIndex * 20));
			return lLabel;
		}

		private Label createMaxDtLabel(int aIndex)
		{
			Label lLabel = this.createStdLabel("maxDtLabel" + aIndex.ToString(), new Point(285, 34 + aIndex * 20));
			return lLabel;
		}

		/// <summary>
		/// Replaces the whole table with one row per series of aChartControl. It reads
		/// chartControl_ for the legend text, so that field must already point to the new chart.
		/// Old labels are removed and disposed, the label and extreme arrays are reallocated, and a
		/// new AnnotationGroup is bound to the new arrays; its callouts stay null until init runs.
		/// </summary>
		private void createNewControls(ChartControl aChartControl)
		{
			int lIndex;
			System.Drawing.Color lColor;

			int lSeriesCount = aChartControl.getSeriesCount();

			// Layout is suspended so the many removes and adds lead to a single layout pass at
			// resume.
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();

			foreach (Label lLabel in this.channelLebels)
			{
				this.groupBox1.Controls.Remove(lLabel);
				lLabel.Dispose();
			}

			foreach (Label lLabel in this.minTempLabels)
			{
				this.groupBox1.Controls.Remove(lLabel);
				lLabel.Dispose();
			}

			foreach (Label lLabel in this.maxTempLabels)
			{
				this.groupBox1.Controls.Remove(lLabel);
				lLabel.Dispose();
			}

			foreach (Label lLabel in this.mindTLabels)
			{
				this.groupBox1.Controls.Remove(lLabel);
				lLabel.Dispose();
			}

			foreach (Label lLabel in this.maxdTLabels)
			{
				this.groupBox1.Controls.Remove(lLabel);
				lLabel.Dispose();
			}

			// A chart with zero series gives empty arrays, which leaves only the header row.
			this.channelLebels = new Label[lSeriesCount];
			this.minTempLabels = new Label[lSeriesCount];
			this.maxTempLabels = new Label[lSeriesCount];
			this.mindTLabels = new Label[lSeriesCount];
			this.maxdTLabels = new Label[lSeriesCount];

			this.minT = new LocalDataPoint[lSeriesCount];
			this.maxT = new LocalDataPoint[lSeriesCount];
			this.minDt = new LocalDataPoint[lSeriesCount];
			this.maxDt = new LocalDataPoint[lSeriesCount];

			this.annotationGroup = new AnnotationGroup(lSeriesCount, minT, maxT, minDt, maxDt);

			for (lIndex = 0; lIndex < lSeriesCount; lIndex++)
			{
				lColor = aChartControl.getSeriesColor(lIndex);

				Label lLabel = this.createChannelLabel(lIndex);
				this.channelLebels[lIndex] = lLabel;
				this.groupBox1.Controls.Add(lLabel);
				// Every label in a row takes that series' colour from the chart.
				lLabel.ForeColor = lColor;
				lLabel.Text = this.chartControl_.CSeries[lIndex].LegendText;

				lLabel = this.createMinLabel(lIndex);
				this.minTempLabels[lIndex] = lLabel;
				this.groupBox1.Controls.Add(lLabel);
				lLabel.ForeColor = lColor;

				lLabel = this.createMaxLabel(lIndex);
				this.maxTempLabels[lIndex] = lLabel;
				this.groupBox1.Controls.Add(lLabel);
				lLabel.ForeColor = lColor;

				lLabel = this.createMinDtLabel(lIndex);
				this.mindTLabels[lIndex] = lLabel;
				this.groupBox1.Controls.Add(lLabel);
				lLabel.ForeColor = lColor;

				lLabel = this.createMaxDtLabel(lIndex);
				this.maxdTLabels[lIndex] = lLabel;
				this.groupBox1.Controls.Add(lLabel);
				lLabel.ForeColor = lColor;
			}

			this.groupBox1.ResumeLayout();
			this.ResumeLayout();

			// The new arrays hold null until here, and every update path dereferences their
			// elements, so this must run before any update.
			this.initMinMax();
		}

		private bool isAlreadyAssigned(ChartControl aChartControl)
		{
			return false;
		}

		/// <summary>
		/// Switches the control to a new chart; a null chart is ignored and leaves the old one in
		/// place. Handlers are first removed from the previous chart so it no longer drives this
		/// control. Then the table and callouts are rebuilt, the new chart's events are subscribed,
		/// and all values are computed once.
		/// </summary>
		public void assignChart(ChartControl aChartControl)
		{
			if (this.isAlreadyAssigned(aChartControl))
			{
				return;
			}

			if (aChartControl == null)
			{
				return;
			}

			if (this.chartControl_ != null)
			{
				this.chartControl_.onDataChanged -= new EventHandler<ChartControl.DataChangedEventArgs>(this.chartControl__onDataChanged);
				this.chartControl_.onAllDataChanged -= new EventHandler(this.chartControl__onAllDataChanged);
			}

			this.chartControl_ = aChartControl;

			this.createNewControls(aChartControl);

			// Clears the chart's annotation collection and creates the callouts. It must follow
			// createNewControls, which made the group this call fills.
			this.annotationGroup.init(this.chartControl_.chart1.Annotations);

			this.chartControl_.onDataChanged += new EventHandler<ChartControl.DataChangedEventArgs>(this.chartControl__onDataChanged);
			this.chartControl_.onAllDataChanged += new EventHandler(this.chartControl__onAllDataChanged);

			this.updateAll();
		}

		private void chartControl__onAllDataChanged(object sender, EventArgs e)
		{
			this.updateAll();
		}

		/// <summary>
		/// Full recompute in this order: extremes from all points, labels, the hover table (now
		/// pointing at the callouts created by init), then the callouts themselves.
		/// </summary>
		private void updateAll()
		{
			this.updateLimits();
			this.updateLabels();
			this.updateCollectionMap();

			this.updateAnnotation();
		}

		/// <summary>
		/// Handles one new sample by turning its time into a point position, then updating
		/// extremes, labels and callouts for that one position only.
		/// </summary>
		private void chartControl__onDataChanged(object sender, ChartControl.DataChangedEventArgs e)
		{
			if (this.chartControl_ == null)
			{
				return;
			}
			if (this.chartControl_.CSeries.Count == 0)
			{
				return;
			}

			Series lSeries = this.chartControl_.CSeries[0];

			// quick and dirty
			DateTime lFirstTime;
			// With no points in the first series, the reference time is the event time itself, so
			// the index becomes 0.
			if (lSeries.Points.Count > 0)
			{
				lFirstTime = DateTime.FromOADate(lSeries.Points[0].XValue);
			} 
			else
			{
				lFirstTime = DateTime.FromOADate(e.time_.ToOADate());
			}
			TimeSpan lDiff = DateTime.FromOADate(e.time_.ToOADate()) - lFirstTime;
			
			// Whole seconds since the first series' first X value, truncated by the cast. Example:
			// first point at 12:00:00 and event at 12:00:05.7 give 5. This number is used directly
			// as a point position in every series, so it lands on the new sample only when points
			// are stored one per second from the first.
			int lIndex = (int)lDiff.TotalSeconds;

			this.updateMinMax(lIndex);
			this.updateLabels();
			this.updateAnnotation();
		}

		/// <summary>
		/// Does nothing if the unit is unchanged. Stored extremes hold raw chart Y values and are
		/// converted only in updateLabels, so the header change and refresh here produce new label
		/// text and callouts.
		/// </summary>
		public void setTemperatureUnit(Temperature.Unit aUnit)
		{
			if (aUnit != this.temperatureUnit_)
			{
				this.temperatureUnit_ = aUnit;

				this.updateLimits();
				this.updateTemperatureUnit();
				this.updateAnnotation();
			}
		}

		/// <summary>
		/// Sets the column headers for Celsius or Fahrenheit; any other unit value leaves the
		/// headers as they were. The dT headers carry no unit in either case. Ends by refreshing
		/// the numbers, which updateLabels converts.
		/// </summary>
		private void updateTemperatureUnit()
		{
			switch (this.temperatureUnit_)
			{
				case Temperature.Unit.Celsius:
					this.label1.Text = "min.T.[°C]:";
					this.label2.Text = "max.T.[°C]:";
					this.label3.Text = "min.dT.:";
					this.label4.Text = "max.dT.:";
					break;
				case Temperature.Unit.Fahrenheit:
					this.label1.Text = "min.T.[°F]:";
					this.label2.Text = "max.T.[°F]:";
					this.label3.Text = "min.dT.:";
					this.label4.Text = "max.dT.:";
					break;
			}

			this.updateLabels();
		}

		/// <summary>
		/// Slope at a point, taken as the change over the two previous steps divided by two: (y[i]
		/// - y[i-2]) / 2. Example: y[3]=50.0 and y[5]=56.0 give 3.0 at index 5. Returns NaN for
		/// indexes 0 and 1, which have no point two steps back, and when either point is empty. The
		/// caller must keep aTimeIndex below the collection's count.
		/// </summary>
		private double calcDt(DataPointCollection aDataCollection, int aTimeIndex)
		{
			if (aTimeIndex < 2)
			{
				return double.NaN;
			}

			double lResult;

			DataPoint lNew = aDataCollection[aTimeIndex];
			DataPoint lOld = aDataCollection[aTimeIndex - 2];

			if (lNew.IsEmpty || lOld.IsEmpty)
			{
				lResult = double.NaN;
			}
			else
			{
				lResult = lNew.YValues[0] - lOld.YValues[0];
				lResult = lResult / 2;
			}

			return lResult;
		}

		/// <summary>
		/// Scans every point's slope and keeps the largest and smallest together with their
		/// indexes. NaN slopes are skipped, and the first real slope seeds both ends. Strict
		/// comparisons keep the earliest index on ties. If no slope is real, both stay reset to
		/// NaN. The refs let the new objects replace the array elements themselves.
		/// </summary>
		private void findMinMaxDt(DataPointCollection aDataCollection, ref LocalDataPoint aMin, ref LocalDataPoint aMax)
		{
			aMin.reset();
			aMax.reset();

			for (int i = 0; i < aDataCollection.Count(); i++)
			{
				double lDt = this.calcDt(aDataCollection, i);

				if (!double.IsNaN(lDt))
				{
					if (double.IsNaN(aMax.value) || (lDt > aMax.value))
					{
						aMax = new LocalDataPoint(i, lDt);
					}

					if (double.IsNaN(aMin.value) || (lDt < aMin.value))
					{
						aMin = new LocalDataPoint(i, lDt);
					}
				}
			}
		}

		/// <summary>
		/// Resets in place; because the arrays are shared, the annotation group sees the reset
		/// values too.
		/// </summary>
		private void resetLimits()
		{
			int lChannels = this.channelCount();
			for (int i = 0; i < lChannels; i++)
			{
				this.minT[i].reset();
				this.maxT[i].reset();
				this.minDt[i].reset();
				this.maxDt[i].reset();
			}
		}

		/// <summary>
		/// Recomputes all extremes from scratch for each channel. Channel i reads CSeries[i], so
		/// the chart must have at least as many series as there are rows. Min and max temperature
		/// use the chart's own search over the first Y value, and IndexOf turns the found point
		/// back into a position for the callout anchor.
		/// </summary>
		private void updateLimits()
		{
			if (this.chartControl_ == null)
			{
				return;
			}

			this.resetLimits();

			int lChannels = this.channelCount();
			for (int i = 0; i < lChannels; i++)
			{
				Series lSeries = this.chartControl_.CSeries[i];
				if (lSeries.Points.Count() > 0)
				{
					DataPoint lMin = lSeries.Points.FindMinByValue();
					if (lMin != null)
					{
						this.minT[i] = new LocalDataPoint(lSeries.Points.IndexOf(lMin), lMin.YValues[0]);
					}

					DataPoint lMax = lSeries.Points.FindMaxByValue();
					if (lMax != null)
					{
						this.maxT[i] = new LocalDataPoint(lSeries.Points.IndexOf(lMax), lMax.YValues[0]);
					}

					// Slope extremes need their own scan because slopes are not stored in the
					// series.
					this.findMinMaxDt(lSeries.Points, ref this.minDt[i], ref this.maxDt[i]);
				}
				else
				{
					this.minT[i].reset();
					this.maxT[i].reset();
					this.minDt[i].reset();
					this.maxDt[i].reset();
				}
			}
		}

		/// <summary>
		/// Adds one to aTime when aTemperature is at or above aRefTemperature; otherwise aTime is
		/// left unchanged.
		/// </summary>
		private void calcTatPoint(ref double aTime, double aTemperature, double aRefTemperature)
		{
			double lSample = 1;
			if (aTemperature >= aRefTemperature)
			{
				aTime = aTime + lSample;
			}
		}

		private int channelCount()
		{
			return this.channelLebels.Count();
		}

		/// <summary>
		/// Incremental update for one sample: the point at aTimeIndex in each series is compared
		/// with the stored extremes and replaces any it beats. Out-of-range indexes and empty
		/// points are skipped. A NaN slope, from an index below 2 or an empty neighbour, only
		/// replaces a stored NaN, because any comparison with NaN is false, so it never overwrites
		/// a real extreme.
		/// </summary>
		private void updateMinMax(int aTimeIndex)
		{
			if (this.chartControl_ == null)
			{
				return;
			}
			
			int lChannelCount = this.channelCount();
			for (int i = 0; i < lChannelCount; i++)
			{
				Series lSeries = this.chartControl_.CSeries[i];
				if ((lSeries.Points.Count() > aTimeIndex) && (aTimeIndex >= 0))
				{
					DataPoint lPoint = lSeries.Points[aTimeIndex];
					if (!lPoint.IsEmpty)
					{
						double lValue = lPoint.YValues[0];

						if (double.IsNaN(this.minT[i].value) || (lValue < this.minT[i].value))
						{
							this.minT[i] = new LocalDataPoint(aTimeIndex, lValue);
						}
						if (double.IsNaN(this.maxT[i].value) || (lValue > this.maxT[i].value))
						{
							this.maxT[i] = new LocalDataPoint(aTimeIndex, lValue);
						}

						lValue = this.calcDt(lSeries.Points, aTimeIndex);

						if (double.IsNaN(this.minDt[i].value) || (lValue < this.minDt[i].value))
						{
							this.minDt[i] = new LocalDataPoint(aTimeIndex, lValue);
						}

						if (double.IsNaN(this.maxDt[i].value) || (lValue > this.maxDt[i].value))
						{
							this.maxDt[i] = new LocalDataPoint(aTimeIndex, lValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes every row's four values, converting to Fahrenheit when that unit is set:
		/// temperatures go through convertToFahrenheit and slopes through convertDiffToFahrenheit.
		/// NaN shows as the unknown placeholder; any other value shows with one decimal.
		/// </summary>
		private void updateLabels()
		{
			if (this.chartControl_ == null)
			{
				return;
			}

			int lChannelCount = this.channelCount();
			for (int i = 0; i < lChannelCount; i++)
			{
				bool lFahrenheit = (this.temperatureUnit_ == Temperature.Unit.Fahrenheit);

				double lTMin = (lFahrenheit ? Temperature.convertToFahrenheit(this.minT[i].value) : this.minT[i].value);
				double lTMax = (lFahrenheit ? Temperature.convertToFahrenheit(this.maxT[i].value) : this.maxT[i].value);
				double lMinDt = (lFahrenheit ? Temperature.convertDiffToFahrenheit(this.minDt[i].value) : this.minDt[i].value);
				double lMaxDt = (lFahrenheit ? Temperature.convertDiffToFahrenheit(this.maxDt[i].value) : this.maxDt[i].value);

				this.minTempLabels[i].Text = (Double.IsNaN(lTMin) ? UNKNOWN_VALUE_TXT : lTMin.ToString(TEMPERATURE_DISPLAY_FORMAT));
				this.maxTempLabels[i].Text = (Double.IsNaN(lTMax) ? UNKNOWN_VALUE_TXT : lTMax.ToString(TEMPERATURE_DISPLAY_FORMAT));
				this.mindTLabels[i].Text = (Double.IsNaN(lMinDt) ? UNKNOWN_VALUE_TXT : lMinDt.ToString(TEMPERATURE_DISPLAY_FORMAT));
				this.maxdTLabels[i].Text = (Double.IsNaN(lMaxDt) ? UNKNOWN_VALUE_TXT : lMaxDt.ToString(TEMPERATURE_DISPLAY_FORMAT));
			}
		}

		/// <summary>
		/// Repositions and shows the callouts for the current extremes; the chart's series array is
		/// indexed by the same position as the rows.
		/// </summary>
		private void showAnnotation()
		{
			if (this.chartControl_ == null)
			{
				return;
			}

			this.annotationGroup.update(this.chartControl_.chart1.Series.ToArray());
		}

		private void hideAnnotation()
		{
			if (this.chartControl_ == null)
			{
				return;
			}

			this.annotationGroup.hide();
		}

		/// <summary>
		/// The checkbox decides whether callouts follow the extremes or are all hidden. Every
		/// update path ends here, so the chart stays in step with the labels.
		/// </summary>
		private void updateAnnotation()
		{
			if(this.checkBox1.Checked)
			{
				this.showAnnotation();
			}
			else
			{
				this.hideAnnotation();
			}
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			this.updateAnnotation();
		}

		/// <summary>
		/// Highlights the callout for the hovered value label; the leave handler undoes it.
		/// </summary>
		private void labelxxx_MouseEnter(object sender, EventArgs e)
		{
			this.annotationGroup.markAnnotation(this.senderToAnnotation(sender));
		}

		private void labelxxx_MouseLeave(object sender, EventArgs e)
		{
			this.annotationGroup.unmarkAnnotation(this.senderToAnnotation(sender));
		}

		/// <summary>
		/// Hashtable's indexer yields null for a missing key, so a label without an entry, or whose
		/// callout is not created yet, gives null. The catch also turns a sender that is not a
		/// Label into null. Both hover handlers ignore null.
		/// </summary>
		private Annotation senderToAnnotation(object sender)
		{
			try
			{
				return (Annotation)this.collectionMap[(Label)sender];
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// An extreme found in a series: index is its point position and value is its Y or slope. A
		/// NaN value means none yet. Reset also sets index 0, which is not read while the value is
		/// NaN because the callout is hidden then.
		/// </summary>
		private class LocalDataPoint
		{
			public int index;
			public double value;

			public LocalDataPoint(int aIndex, double aValue)
			{
				this.index = aIndex;
				this.value = aValue;
			}

			public LocalDataPoint()
			{
				this.reset();
			}

			public void reset()
			{
				this.index = 0;
				this.value = double.NaN;
			}
		}

		/// <summary>
		/// Holds four callouts per series, one per extreme kind, and keeps references to the
		/// control's extreme arrays so update reads the latest values without being passed them.
		/// The array lengths must equal the row count the control uses.
		/// </summary>
		private class AnnotationGroup
		{
			public CalloutAnnotation[] aNminT;
			public CalloutAnnotation[] aNmaxT;
			public CalloutAnnotation[] aNminDt;
			public CalloutAnnotation[] aNmaxDt;

			private LocalDataPoint[] minT;
			private LocalDataPoint[] maxT;
			private LocalDataPoint[] minDt;
			private LocalDataPoint[] maxDt;

			public AnnotationGroup(int aInGroupCount, LocalDataPoint[] aMin, LocalDataPoint[] aMax, LocalDataPoint[] aMinDt, LocalDataPoint[] aMaxDt)
			{
				this.minT = aMin;
				this.maxT = aMax;
				this.minDt = aMinDt;
				this.maxDt = aMaxDt;

				this.aNminT = new CalloutAnnotation[aInGroupCount];
				this.aNmaxT = new CalloutAnnotation[aInGroupCount];
				this.aNminDt = new CalloutAnnotation[aInGroupCount];
				this.aNmaxDt = new CalloutAnnotation[aInGroupCount];
			}

			/// <summary>
			/// Clears every annotation on the chart, not only this group's earlier callouts, then
			/// adds 4 × count hidden callouts. Updates are suspended so the chart redraws once at
			/// resume.
			/// </summary>
			public void init(AnnotationCollection aCollection)
			{
				aCollection.SuspendUpdates();
				aCollection.Clear();

				this.createSubgroup(aCollection, ref this.aNminT, "Min.");
				this.createSubgroup(aCollection, ref this.aNmaxT, "Max.");
				this.createSubgroup(aCollection, ref this.aNminDt, "Min.dT");
				this.createSubgroup(aCollection, ref this.aNmaxDt, "Max.dT");
				
				aCollection.ResumeUpdates();
			}

			/// <summary>
			/// Makes every callout visible regardless of data; unlike update, it does not
			/// reposition them.
			/// </summary>
			public void showAll()
			{
				foreach (CalloutAnnotation lAnnotation in this.aNminT)
				{
					lAnnotation.Visible = true;
				}
				foreach (CalloutAnnotation lAnnotation in this.aNmaxT)
				{
					lAnnotation.Visible = true;
				}
				foreach (CalloutAnnotation lAnnotation in this.aNminDt)
				{
					lAnnotation.Visible = true;
				}
				foreach (CalloutAnnotation lAnnotation in this.aNmaxDt)
				{
					lAnnotation.Visible = true;
				}
			}

			/// <summary>
			/// Hides every callout. The callouts must exist, and the control only calls this once a
			/// chart is assigned and init has run.
			/// </summary>
			public void hide()
			{
				foreach (CalloutAnnotation lAnnotation in this.aNminT)
				{
					lAnnotation.Visible = false;
				}
				foreach (CalloutAnnotation lAnnotation in this.aNmaxT)
				{
					lAnnotation.Visible = false;
				}
				foreach (CalloutAnnotation lAnnotation in this.aNminDt)
				{
					lAnnotation.Visible = false;
				}
				foreach (CalloutAnnotation lAnnotation in this.aNmaxDt)
				{
					lAnnotation.Visible = false;
				}
			}

			public void update(Series[] aSeries)
			{
				this.updateSubgroup(aSeries, ref this.aNminT, this.minT);
				this.updateSubgroup(aSeries, ref this.aNmaxT, this.maxT);
				this.updateSubgroup(aSeries, ref this.aNminDt, this.minDt);
				this.updateSubgroup(aSeries, ref this.aNmaxDt, this.maxDt);
			}

			/// <summary>
			/// A callout is shown only when its series is enabled and its value is real; it is then
			/// anchored to the stored point and takes that point's colour. Position i in aSeries
			/// must be the same series whose points produced the stored index.
			/// </summary>
			private void updateSubgroup(Series[] aSeries, ref CalloutAnnotation[] aAnnotation, LocalDataPoint[] aDataPoint)
			{
				for (int i = 0; i < aAnnotation.Count(); i++)
				{
					bool lVisible = aSeries[i].Enabled && !double.IsNaN(aDataPoint[i].value);
					aAnnotation[i].Visible = lVisible;
					if (lVisible)
					{
						aAnnotation[i].AnchorDataPoint = aSeries[i].Points[aDataPoint[i].index];
						aAnnotation[i].ForeColor = aAnnotation[i].AnchorDataPoint.Color;
					}
				}
			}

			/// <summary>
			/// Fills the passed array with fixed, hidden callouts titled aName. The smart-label
			/// settings keep them off data markers and keep them shown when they overlap each
			/// other.
			/// </summary>
			private void createSubgroup(AnnotationCollection aCollection, ref CalloutAnnotation[] aAnnotation, string aName)
			{
				for (int i = 0; i < aAnnotation.Count(); i++)
				{
					aAnnotation[i] = new CalloutAnnotation();
					CalloutAnnotation lAnnotation = aAnnotation[i];
					lAnnotation.Visible = false;
					lAnnotation.Text = aName;
					lAnnotation.AllowMoving = false;					
					lAnnotation.IsSizeAlwaysRelative = true;
					lAnnotation.SmartLabelStyle.Enabled = true;
					lAnnotation.SmartLabelStyle.IsOverlappedHidden = false;
					lAnnotation.SmartLabelStyle.IsMarkerOverlappingAllowed = false;
					
					aCollection.Add(lAnnotation);
				}
			}

			/// <summary>
			/// Highlights a callout with a red frame, yellow fill, bold underlined text and doubled
			/// height.
			/// </summary>
			public void markAnnotation(Annotation aAnnotation)
			{
				if(aAnnotation == null)
				{
					return;
				}

				aAnnotation.ResizeToContent();
				aAnnotation.LineColor = Color.Red;
				aAnnotation.BackColor = Color.LightYellow;
				// unmarkAnnotation halves the height again, so marks and unmarks must come in
				// pairs or the height drifts.
				aAnnotation.Height *= 2;
				aAnnotation.LineWidth = 1;
				aAnnotation.Font = new Font(aAnnotation.Font, FontStyle.Bold | FontStyle.Underline);
			}

			public void unmarkAnnotation(Annotation aAnnotation)
			{
				if(aAnnotation == null)
				{
					return;
				}

				aAnnotation.LineColor = Color.Black;
				aAnnotation.BackColor = Color.White;
				aAnnotation.Height /= 2;
				aAnnotation.Font = new Font(aAnnotation.Font, FontStyle.Regular);
				aAnnotation.LineWidth = 1;
				// Resized last so the box fits the regular font.
				aAnnotation.ResizeToContent();
			}
		}

		#region WinFormeska
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created non-control parts. The labels, including those
            // made at runtime, are children of groupBox1 and are disposed with the control tree by
            // the base call.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.label2 = new System.Windows.Forms.Label();
			this.label104 = new System.Windows.Forms.Label();
			this.label103 = new System.Windows.Forms.Label();
			this.label102 = new System.Windows.Forms.Label();
			this.label101 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label004 = new System.Windows.Forms.Label();
			this.label003 = new System.Windows.Forms.Label();
			this.label002 = new System.Windows.Forms.Label();
			this.label001 = new System.Windows.Forms.Label();
			this.Label014 = new System.Windows.Forms.Label();
			this.Label013 = new System.Windows.Forms.Label();
			this.Label012 = new System.Windows.Forms.Label();
			this.Label011 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label304 = new System.Windows.Forms.Label();
			this.label303 = new System.Windows.Forms.Label();
			this.label302 = new System.Windows.Forms.Label();
			this.label301 = new System.Windows.Forms.Label();
			this.label201 = new System.Windows.Forms.Label();
			this.label202 = new System.Windows.Forms.Label();
			this.label204 = new System.Windows.Forms.Label();
			this.label203 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(137, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(60, 16);
			this.label2.TabIndex = 31;
			this.label2.Text = "max.T.[°C]:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label104
			// 
			this.label104.Location = new System.Drawing.Point(154, 100);
			this.label104.Name = "label104";
			this.label104.Size = new System.Drawing.Size(40, 16);
			this.label104.TabIndex = 30;
			this.label104.Text = "0,0";
			this.label104.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label104.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label104.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label103
			// 
			this.label103.Location = new System.Drawing.Point(154, 78);
			this.label103.Name = "label103";
			this.label103.Size = new System.Drawing.Size(40, 16);
			this.label103.TabIndex = 29;
			this.label103.Text = "0,0";
			this.label103.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label103.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label103.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label102
			// 
			this.label102.Location = new System.Drawing.Point(154, 56);
			this.label102.Name = "label102";
			this.label102.Size = new System.Drawing.Size(40, 16);
			this.label102.TabIndex = 28;
			this.label102.Text = "0,0";
			this.label102.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label102.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label102.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label101
			// 
			this.label101.Location = new System.Drawing.Point(154, 34);
			this.label101.Name = "label101";
			this.label101.Size = new System.Drawing.Size(40, 16);
			this.label101.TabIndex = 27;
			this.label101.Text = "0,0";
			this.label101.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label101.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label101.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(72, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 16);
			this.label1.TabIndex = 26;
			this.label1.Text = "min.T.[°C]:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label004
			// 
			this.label004.Location = new System.Drawing.Point(89, 100);
			this.label004.Name = "label004";
			this.label004.Size = new System.Drawing.Size(40, 16);
			this.label004.TabIndex = 25;
			this.label004.Text = "0,0";
			this.label004.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label004.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label004.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label003
			// 
			this.label003.Location = new System.Drawing.Point(89, 78);
			this.label003.Name = "label003";
			this.label003.Size = new System.Drawing.Size(40, 16);
			this.label003.TabIndex = 24;
			this.label003.Text = "0,0";
			this.label003.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label003.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label003.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label002
			// 
			this.label002.Location = new System.Drawing.Point(89, 56);
			this.label002.Name = "label002";
			this.label002.Size = new System.Drawing.Size(40, 16);
			this.label002.TabIndex = 23;
			this.label002.Text = "0,0";
			this.label002.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label002.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label002.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label001
			// 
			this.label001.Location = new System.Drawing.Point(89, 34);
			this.label001.Name = "label001";
			this.label001.Size = new System.Drawing.Size(40, 16);
			this.label001.TabIndex = 22;
			this.label001.Text = "0,0";
			this.label001.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label001.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label001.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// Label014
			// 
			this.Label014.Location = new System.Drawing.Point(13, 100);
			this.Label014.Name = "Label014";
			this.Label014.Size = new System.Drawing.Size(80, 16);
			this.Label014.TabIndex = 21;
			this.Label014.Text = "TC-B";
			// 
			// Label013
			// 
			this.Label013.Location = new System.Drawing.Point(13, 78);
			this.Label013.Name = "Label013";
			this.Label013.Size = new System.Drawing.Size(80, 16);
			this.Label013.TabIndex = 20;
			this.Label013.Text = "TC-T";
			// 
			// Label012
			// 
			this.Label012.Location = new System.Drawing.Point(13, 56);
			this.Label012.Name = "Label012";
			this.Label012.Size = new System.Drawing.Size(80, 16);
			this.Label012.TabIndex = 19;
			this.Label012.Text = "Rear heater";
			// 
			// Label011
			// 
			this.Label011.ForeColor = System.Drawing.SystemColors.MenuHighlight;
			this.Label011.Location = new System.Drawing.Point(13, 34);
			this.Label011.Name = "Label011";
			this.Label011.Size = new System.Drawing.Size(80, 16);
			this.Label011.TabIndex = 18;
			this.Label011.Text = "Front heater";
			// 
			// groupBox1
			// 
			this.groupBox1.AutoSize = true;
			this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.groupBox1.Controls.Add(this.checkBox1);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label304);
			this.groupBox1.Controls.Add(this.label303);
			this.groupBox1.Controls.Add(this.label302);
			this.groupBox1.Controls.Add(this.label301);
			this.groupBox1.Controls.Add(this.label201);
			this.groupBox1.Controls.Add(this.label202);
			this.groupBox1.Controls.Add(this.label204);
			this.groupBox1.Controls.Add(this.label203);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.Label011);
			this.groupBox1.Controls.Add(this.label104);
			this.groupBox1.Controls.Add(this.Label012);
			this.groupBox1.Controls.Add(this.label103);
			this.groupBox1.Controls.Add(this.Label013);
			this.groupBox1.Controls.Add(this.label102);
			this.groupBox1.Controls.Add(this.Label014);
			this.groupBox1.Controls.Add(this.label101);
			this.groupBox1.Controls.Add(this.label001);
			this.groupBox1.Controls.Add(this.label002);
			this.groupBox1.Controls.Add(this.label004);
			this.groupBox1.Controls.Add(this.label003);
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(331, 132);
			this.groupBox1.TabIndex = 32;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Min/Max";
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.checkBox1.Location = new System.Drawing.Point(16, 17);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(15, 14);
			this.checkBox1.TabIndex = 42;
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.Visible = false;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(203, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(60, 16);
			this.label3.TabIndex = 36;
			this.label3.Text = "min.dT.:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(265, 12);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 16);
			this.label4.TabIndex = 41;
			this.label4.Text = "max.dT.:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label304
			// 
			this.label304.Location = new System.Drawing.Point(285, 100);
			this.label304.Name = "label304";
			this.label304.Size = new System.Drawing.Size(40, 16);
			this.label304.TabIndex = 40;
			this.label304.Text = "0,0";
			this.label304.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label304.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label304.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label303
			// 
			this.label303.Location = new System.Drawing.Point(285, 78);
			this.label303.Name = "label303";
			this.label303.Size = new System.Drawing.Size(40, 16);
			this.label303.TabIndex = 39;
			this.label303.Text = "0,0";
			this.label303.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label303.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label303.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label302
			// 
			this.label302.Location = new System.Drawing.Point(285, 56);
			this.label302.Name = "label302";
			this.label302.Size = new System.Drawing.Size(40, 16);
			this.label302.TabIndex = 38;
			this.label302.Text = "0,0";
			this.label302.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label302.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label302.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label301
			// 
			this.label301.Location = new System.Drawing.Point(285, 34);
			this.label301.Name = "label301";
			this.label301.Size = new System.Drawing.Size(40, 16);
			this.label301.TabIndex = 37;
			this.label301.Text = "0,0";
			this.label301.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label301.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label301.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label201
			// 
			this.label201.Location = new System.Drawing.Point(220, 34);
			this.label201.Name = "label201";
			this.label201.Size = new System.Drawing.Size(40, 16);
			this.label201.TabIndex = 32;
			this.label201.Text = "0,0";
			this.label201.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label201.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label201.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label202
			// 
			this.label202.Location = new System.Drawing.Point(220, 56);
			this.label202.Name = "label202";
			this.label202.Size = new System.Drawing.Size(40, 16);
			this.label202.TabIndex = 33;
			this.label202.Text = "0,0";
			this.label202.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label202.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label202.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label204
			// 
			this.label204.Location = new System.Drawing.Point(220, 100);
			this.label204.Name = "label204";
			this.label204.Size = new System.Drawing.Size(40, 16);
			this.label204.TabIndex = 35;
			this.label204.Text = "0,0";
			this.label204.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label204.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label204.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// label203
			// 
			this.label203.Location = new System.Drawing.Point(220, 78);
			this.label203.Name = "label203";
			this.label203.Size = new System.Drawing.Size(40, 16);
			this.label203.TabIndex = 34;
			this.label203.Text = "0,0";
			this.label203.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label203.MouseEnter += new System.EventHandler(this.labelxxx_MouseEnter);
			this.label203.MouseLeave += new System.EventHandler(this.labelxxx_MouseLeave);
			// 
			// MinMaxControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.groupBox1);
			this.Name = "MinMaxControl";
			this.Size = new System.Drawing.Size(337, 138);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
        }
        #endregion
		#endregion
	}
}
