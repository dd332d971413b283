/*
 * Feeds samples into a ChartControl and checks the minimum, maximum and rate labels that
 * MinMaxControl shows for each series. It covers Celsius and Fahrenheit, and checks that the
 * labels show "-.-" whenever no value is known.
 */
using System;
using OvenCommander.Controls;
using OvenCommander.Tools;
using Xunit;

namespace OvenCommander.Tests
{
    public class MinMaxControlTests
    {
        private ChartControl chartControl_ = new ChartControl();
        private MinMaxControl minMax_ = new MinMaxControl();

        public MinMaxControlTests()
        {
            minMax_.assignChart(chartControl_);
        }

        private string label(string aName)
        {
            return minMax_.Controls.Find(aName, true)[0].Text;
        }

        private void addSamples(params double[] aFrontHeater)
        {
            for (int i = 0; i < aFrontHeater.Length; i++)
            {
                // One sample is added per second. The second series is always NaN, and the last
                // two are constant at 25.0.
                chartControl_.addData(new DateTime(0).AddSeconds(i), new[] { aFrontHeater[i], double.NaN, 25.0, 25.0 });
            }
        }

        [Fact]
        public void NoSampleShowsUnknownValues()
        {
            Assert.Equal("-.-", label("minLabel0"));
            Assert.Equal("-.-", label("maxDtLabel3"));
        }

        [Fact]
        public void SamplesGiveMinMaxTemperatureAndRate()
        {
            addSamples(40.0, 30.0, 35.0, 31.0);

            Assert.Equal(30.0.ToString("0.0"), label("minLabel0"));
            Assert.Equal(40.0.ToString("0.0"), label("maxLabel0"));
            Assert.Equal((-2.5).ToString("0.0"), label("minDtLabel0"));
            Assert.Equal(0.5.ToString("0.0"), label("maxDtLabel0"));
            // The second series holds only NaN, so its maximum stays unknown.
            Assert.Equal("-.-", label("maxLabel1"));
            Assert.Equal(25.0.ToString("0.0"), label("maxLabel2"));
        }

        [Fact]
        public void FahrenheitConvertsTemperaturesAndRates()
        {
            // Changing the unit on a control with no chart assigned must not throw.
            new MinMaxControl().setTemperatureUnit(Temperature.Unit.Fahrenheit); // before any chart
            addSamples(40.0, 30.0, 35.0);
            minMax_.setTemperatureUnit(Temperature.Unit.Fahrenheit);

            Assert.Equal("min.T.[°F]:", label("label1"));
            // Temperatures convert with the offset, so 30 °C becomes 86 °F and 40 °C becomes 104
            // °F. Rates are only scaled by 1.8, so -2.5 becomes -4.5.
            Assert.Equal(86.0.ToString("0.0"), label("minLabel0"));
            Assert.Equal(104.0.ToString("0.0"), label("maxLabel0"));
            Assert.Equal((-4.5).ToString("0.0"), label("minDtLabel0"));
        }

        [Fact]
        public void ClearedChartShowsUnknownValuesAgain()
        {
            addSamples(40.0, 30.0, 35.0);
            chartControl_.clearData();
            Assert.Equal("-.-", label("maxLabel0"));
        }
    }
}
