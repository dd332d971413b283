/*
 * Drives MainForm through its buttons and menu items and checks the status text, the configuration
 * and the charts. When the connect button is used, the license is checked first. On refusal the
 * form shows the reason and leaves the connection closed. The last test opens the connection and
 * starts the session directly, so it can reach reading, drawing and writing programs. Replies
 * arrive on the form's thread, so tests pump messages with TestOven.pumpUntil until the state they
 * wait for appears.
 */
using System;
using System.IO;
using License;
using OvenCommander.Prg;
using OvenCommander.Tools;
using Xunit;

namespace OvenCommander.Tests
{
    /// <summary>
    /// The main window as the program starts it, with the stand-in oven and no valid license.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Script for TestOven.use. The tests show that its first register, 2345, is drawn as
        /// 234.5, and that its program has two zones, the second with a front temperature of 2000.
        /// </summary>
        private const string OVEN = "R 0x2000 2345 2310 10000 2298\nI 0x80 4711\nF 12288 0 2 2\nF 12288 50 90 1500 1450 60 2000 1950\n";

        private AppCfg cfg_ = TestOven.cfg();
        private MainForm form_;

        public MainFormTests()
        {
            // The configuration is shared across tests, so the options are reset before the form
            // is created. Each test then begins in Celsius, with program on chart and auto update
            // on.
            cfg_.setTemperatureUnit(Temperature.Unit.Celsius);
            cfg_.setProgramOnChart(true);
            cfg_.setProgramAutoUpdate(true);
            form_ = new MainForm();
            // Reading Handle forces the window to be created now, so it has a handle on this
            // thread before anything is posted to it.
            IntPtr handle = form_.Handle;
        }

        public void Dispose()
        {
            form_.disconnect();
            form_.connection_.exit();
            form_.Dispose();
        }

        private string connect()
        {
            form_.connectButton_.PerformClick();
            // The license check ends with a status beginning "License: ", and messages are pumped
            // until that status appears.
            TestOven.pumpUntil(() => form_.status_.Text.StartsWith("License: "));
            return form_.status_.Text;
        }

        [Fact]
        public void ConnectWithoutAnOvenSaysSo()
        {
            TestOven.use(null);
            Assert.Equal("Oven Commander " + typeof(MainForm).Assembly.GetName().Version, form_.Text);
            form_.connectButton_.PerformClick();
            // With no oven, the status is set during the click itself, so no pumping is needed.
            Assert.Equal("No oven found", form_.status_.Text);
        }

        [Fact]
        public void ConnectIsRefusedWithTheLicenseReasonAndClosed()
        {
            TestOven.use(OVEN);
            string path = Path.GetTempFileName();
            // GetTempFileName creates the file, so deleting it leaves a path that does not exist.
            File.Delete(path);
            cfg_.setLicenseKeyPath(path);
            Assert.Equal("License: file not found", connect());
            Assert.False(form_.connection_.isConnected());

            File.WriteAllBytes(path, new byte[64]);
            Assert.Equal("License: ReadError", connect());

            using (FileStream file = File.Create(path))
            {
                new LicenseKey().save(file);
            }
            Assert.Equal("License: FAIL", connect());
            Assert.False(form_.connection_.isConnected());
        }

        [Fact]
        public void OptionsChangeAppCfgAndTheViews()
        {
            form_.programChart_.assignProgram(new ProgramOneTemp { zones_ = new[] { new ProgramOneTemp.Zone { time_ = 60, temp_ = 1500 } } });

            form_.fahrenheitItem_.PerformClick();
            Assert.Equal(Temperature.Unit.Fahrenheit, cfg_.getTemperatureUnit());
            Assert.Equal(Temperature.Unit.Fahrenheit, form_.programChart_.getTemperatureUnit());
            Assert.Equal("min.T.[°F]:", form_.minMaxControl_.Controls.Find("label1", true)[0].Text);
            // The first chart series is disabled while Fahrenheit is shown, and it is enabled
            // again in Celsius below.
            Assert.False(form_.chartControl_.CSeries[0].Enabled);
            Assert.True(form_.fahrenheitItem_.Checked);

            form_.programOnChartItem_.PerformClick();
            Assert.False(cfg_.getProgramOnChart());
            Assert.False(form_.programChart_.isProgramEnabled());

            form_.autoUpdateItem_.PerformClick();
            Assert.False(cfg_.getProgramAutoUpdate());
            Assert.False(form_.autoUpdateItem_.Checked);

            // Each item toggles, so the second clicks return to Celsius and to program on chart,
            // while auto update stays off.
            form_.fahrenheitItem_.PerformClick();
            form_.programOnChartItem_.PerformClick();
            Assert.Equal(Temperature.Unit.Celsius, form_.programChart_.getTemperatureUnit());
            Assert.True(form_.chartControl_.CSeries[0].Enabled);
            Assert.True(form_.programChart_.isProgramEnabled());
        }

        [Fact]
        public void BehindTheLicenseReadingsAreDrawnAndTheProgramIsReadAndWrittenBack()
        {
            TestOven.use(OVEN);
            form_.connection_.setDeviceId(0);
            Assert.True(form_.connection_.open());
            // Opening the connection and starting the session directly skips the license check
            // that the connect button makes.
            form_.startSession();
            TestOven.pumpUntil(() => form_.programChart_.getProgram() != null && form_.chartControl_.CSeries[0].Points.Count > 0);

            Assert.Equal(234.5, form_.chartControl_.CSeries[0].Points[0].YValues[0]);
            Assert.True(form_.chartControl_.CSeries[2].Points[0].IsEmpty);
            Assert.Equal(234.5.ToString("0.0"), form_.minMaxControl_.Controls.Find("minLabel0", true)[0].Text);
            ProgramTwoTemp program = Assert.IsType<ProgramTwoTemp>(form_.programChart_.getProgram());
            Assert.Equal(2000, program.zones_[1].front_);
            Assert.Equal(4, form_.programChart_.CSeries[0].Points.Count);

            var axisX = form_.chartControl_.chart1.ChartAreas[0].AxisX;
            var axisY = form_.chartControl_.chart1.ChartAreas[0].AxisY;
            // 45 s lies inside the first zone, whose front level is at 150 °C. Dragging it to 160
            // °C writes the program, and reading it back gives about 1600 tenths; the range allows
            // for pixel rounding.
            double x = axisX.ValueToPixelPosition(new DateTime(0).AddSeconds(45).ToOADate());
            TestOven.drag(form_.chartControl_.chart1, x, axisY.ValueToPixelPosition(150), x, axisY.ValueToPixelPosition(160));
            TestOven.pumpUntil(() => form_.status_.Text == "Program written");

            form_.readButton_.PerformClick();
            TestOven.pumpUntil(() => form_.programChart_.getProgram() != program);
            Assert.InRange(((ProgramTwoTemp)form_.programChart_.getProgram()).zones_[0].front_, 1590, 1610);

            // Program 2 reads back as erased, which leaves the program chart empty.
            form_.programBox_.Text = "2";
            form_.readButton_.PerformClick();
            TestOven.pumpUntil(() => form_.programChart_.getProgram() is ProgramErased);
            Assert.Equal(0, form_.programChart_.CSeries[0].Points.Count);
            // Text that is not a number is refused at once with a status beginning "Program: ", so
            // no pumping is needed.
            form_.programBox_.Text = "next";
            form_.readButton_.PerformClick();
            Assert.StartsWith("Program: ", form_.status_.Text);
        }
    }
}
