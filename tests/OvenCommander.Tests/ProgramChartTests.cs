/*
 * Checks how ProgramChart draws a two-temperature program on a ChartControl and how mouse drags on
 * the chart edit it. The chart is sized so that axis values map to real pixel positions. x() and
 * y() convert seconds and degrees into those pixels, and TestOven.drag presses, moves and releases
 * the mouse between two of them. Program temperatures are stored in tenths of a degree, so a level
 * drawn at 200 is 2000 in the zone. Results that depend on where a drag is dropped are checked
 * with a small range.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using OvenCommander.Controls;
using OvenCommander.Prg;
using OvenCommander.Tools;
using Xunit;

namespace OvenCommander.Tests
{
    public class ProgramChartTests
    {
        private ChartControl chartControl_ = new ChartControl { Size = new Size(800, 500) };
        private ProgramChart programChart_;
        /// <summary>
        /// Zones: 60 s at 150.0/140.0, 90 s at 200.0/190.0 and 30 s at 240.0/230.0, front then
        /// rear.
        /// </summary>
        private ProgramTwoTemp program_ = new ProgramTwoTemp
        {
            zones_ = new[] { zone(60, 1500, 1400), zone(90, 2000, 1900), zone(30, 2400, 2300) }
        };

        public ProgramChartTests()
        {
            // TestOven.cfg() sets up AppCfg before ProgramChart is created.
            TestOven.cfg();
            Chart chart = chartControl_.chart1;
            programChart_ = new ProgramChart(ref chart);
            programChart_.assignProgram(program_);
        }

        private static ProgramZones_T1.Zone zone(int aTime, int aFront, int aRear)
        {
            return new ProgramZones_T1.Zone { time_ = aTime, front_ = aFront, rear_ = aRear };
        }

        private double x(int aSeconds)
        {
            return chartControl_.chart1.ChartAreas[0].AxisX.ValueToPixelPosition(new DateTime(0).AddSeconds(aSeconds).ToOADate());
        }

        private double y(double aTemperature)
        {
            return chartControl_.chart1.ChartAreas[0].AxisY.ValueToPixelPosition(aTemperature);
        }

        private Series series(string aName)
        {
            return chartControl_.chart1.Series.Single(s => s.Name == aName);
        }

        [Fact]
        public void TwoTemperatureProgramIsTwoLinesOfTwoPointsAZone()
        {
            Assert.Equal(2, programChart_.CSeries.Count);
            Assert.All(programChart_.CSeries, s => Assert.Equal(6, s.Points.Count));
            // Each zone adds a start point and an end point. Points 2 and 3 are therefore zone 1,
            // from 60 s to 150 s, at 200.0 front and 190.0 rear.
            Assert.Equal(200.0, programChart_.CSeries[0].Points[3].YValues[0]);
            Assert.Equal(190.0, programChart_.CSeries[1].Points[2].YValues[0]);
            Assert.Equal(new DateTime(0).AddSeconds(150).ToOADate(), programChart_.CSeries[1].Points[3].XValue);
            Assert.True(programChart_.isProgramEnabled());
        }

        [Fact]
        public void DraggingAZoneLevelChangesItsTemperatureWithinTheLimits()
        {
            AppCfg cfg = AppCfg.instance();
            Limits<TypeTemp> limits = cfg.tempLimits();
            ZoneTempChangedEventArgs changed = null;
            programChart_.onProgramTempChanged += (s, e) => changed = e;
            try
            {
                // With a maximum of 210 °C, dragging zone 1's front level from 200 to 230 stores
                // 2100. The old limits are restored even if the drag throws.
                cfg.setTemperatureLimits(new Limits<TypeTemp>(new Limits<TypeTemp>.LimitsData(20, 210)));
                TestOven.drag(chartControl_.chart1, (x(60) + x(150)) / 2, y(200), (x(60) + x(150)) / 2, y(230));
            }
            finally
            {
                cfg.setTemperatureLimits(limits);
            }
            Assert.Equal(2100, program_.zones_[1].front_);
            Assert.Equal(1900, program_.zones_[1].rear_);
            Assert.Equal(1, changed.zoneIndex_);
            Assert.Equal(0, changed.tempIndex_);
            Assert.Equal(2100, changed.temp_);

            // Starting on the rear level at 190 picks tempIndex_ 1 and moves the rear to about
            // 170, leaving the front alone.
            TestOven.drag(chartControl_.chart1, (x(60) + x(150)) / 2, y(190), (x(60) + x(150)) / 2, y(170));
            Assert.InRange(program_.zones_[1].rear_, 1690, 1710);
            Assert.Equal(1, changed.tempIndex_);
        }

        [Fact]
        public void DraggingTheRearLevelInFahrenheitChangesTheRearTemperature()
        {
            programChart_.setTemperatureUnit(Temperature.Unit.Fahrenheit);
            // 374 °F and 338 °F are 190 °C and 170 °C, so this is the same rear drag made in
            // Fahrenheit.
            TestOven.drag(chartControl_.chart1, (x(60) + x(150)) / 2, y(374), (x(60) + x(150)) / 2, y(338));
            Assert.InRange(program_.zones_[1].rear_, 1690, 1710);
            Assert.Equal(2000, program_.zones_[1].front_);
        }

        [Fact]
        public void DraggingAZoneStartCornerChangesThePreviousZoneTime()
        {
            ZoneTimeChangedEventArgs changed = null;
            programChart_.onProgramTimeChanged += (s, e) => changed = e;
            // Grab zone 2's level just right of and above its start, nearer to the corner
            // sideways than to the level, and more than 4 pixels from the edge below the corner.
            double cornerX = Math.Ceiling(x(150)) + 2;
            double cornerY = Math.Ceiling(y(240)) - 4;
            // Moving zone 2's start from 150 s to 120 s shortens zone 1 from 90 s to 60 s, while
            // zones 0 and 2 keep their durations.
            TestOven.drag(chartControl_.chart1, cornerX, cornerY, x(120), cornerY);

            Assert.InRange(program_.zones_[1].time_, 59, 61);
            Assert.Equal(60, program_.zones_[0].time_);
            Assert.Equal(30, program_.zones_[2].time_);
            Assert.Equal(1, changed.zoneIndex_);
        }

        [Fact]
        public void DraggingAZoneLevelFromItsStartMovesThatZoneInBothUnits()
        {
            // Beside the edge before zone 2, at zone 2's level.
            TestOven.drag(chartControl_.chart1, x(150) - 2, y(240), x(150) - 2, y(220));

            Assert.InRange(program_.zones_[2].front_, 2190, 2210);
            Assert.Equal(2000, program_.zones_[1].front_);
            // The Fahrenheit series follows the change too. 220 °C is 428 °F at point 4, while
            // zone 1's end, at 200 °C, stays at 392 °F.
            Assert.InRange(series("Fprogram 0").Points[4].YValues[0], 426.0, 430.0);
            Assert.Equal(392.0, series("Fprogram 0").Points[3].YValues[0]);
        }

        [Fact]
        public void DraggingZoneEdgesInFahrenheitStoresTheZoneTimesAndKeepsTheZoneStarts()
        {
            programChart_.setTemperatureUnit(Temperature.Unit.Fahrenheit);
            // Zone 1's level beside its start, then the edge before zone 2 itself.
            double cornerX = Math.Ceiling(x(60)) + 2;
            double cornerY = Math.Ceiling(y(392)) - 4;
            // 392 °F is zone 1's 200 °C level. Dragging beside its start from 60 s to 80 s leaves
            // zone 0 about 80 s long.
            TestOven.drag(chartControl_.chart1, cornerX, cornerY, x(80), cornerY);
            double zone1Start = series("Fprogram 0").Points[2].XValue;
            TestOven.drag(chartControl_.chart1, x(150), y(455), x(170), y(455));

            Assert.InRange(program_.zones_[0].time_, 79, 81);
            Assert.InRange(program_.zones_[1].time_, 89, 91);
            // zone1Start was taken between the two drags, and it must not move when the edge
            // before zone 2 is dragged.
            Assert.Equal(zone1Start, series("Fprogram 0").Points[2].XValue);
        }
    }
}
