/*
 * Ties an oven session together. connect opens device 0 and asks for its serial number, and
 * nothing else starts until the reply handler has validated the license. On PASS, startSession
 * clears the chart, starts the DataCollector and reads the program. Readings flow from the
 * collector into ChartControl, and program files flow through client_.readFile into ProgramChart.
 * They go back through sendFile on Write or, with auto update, on every program edit. Every option
 * lives in AppCfg, and cfg__onDataChanged pushes it to the controls and menu checks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using License;
using Modbus;
using OvenCommander.Controls;
using OvenCommander.Tools;

namespace OvenCommander
{
    /// <summary>
    /// The main window: connects to the oven, checks its license, shows the live temperatures and
    /// reads, draws and writes the oven's programs. Every message goes to the status line.
    /// </summary>
    public class MainForm : Form
    {
        internal ToolStripButton connectButton_ = new ToolStripButton("Connect");
        internal ToolStripButton disconnectButton_ = new ToolStripButton("Disconnect");
        internal ToolStripTextBox programBox_ = new ToolStripTextBox();
        internal ToolStripButton readButton_ = new ToolStripButton("Read");
        internal ToolStripButton writeButton_ = new ToolStripButton("Write");
        internal ToolStripMenuItem fahrenheitItem_ = new ToolStripMenuItem("°F");
        internal ToolStripMenuItem programOnChartItem_ = new ToolStripMenuItem("Program on chart");
        internal ToolStripMenuItem autoUpdateItem_ = new ToolStripMenuItem("Program auto update");
        internal ToolStripMenuItem licenseFileItem_ = new ToolStripMenuItem("License file…");
        internal ToolStripStatusLabel status_ = new ToolStripStatusLabel();

        internal ChartControl chartControl_ = new ChartControl();
        internal MinMaxControl minMaxControl_ = new MinMaxControl();
        internal ProgramChart programChart_;

        internal ModbusConnection connection_;
        internal ModbusClientExt client_ = new ModbusClientExt();
        private DataCollector dataCollector_ = new DataCollector();
        private AppCfg cfg_ = AppCfg.instance();

        private UInt16 programFile_ = (UInt16)OvenTools.FILE_DIRECT_PROGRAM;
        private DateTime collectStart_;

        public MainForm()
        {
            Text = ApplicationInfo.Title + " " + ApplicationInfo.Version;
            Size = new Size(1000, 650);

            ToolStripDropDownButton options = new ToolStripDropDownButton("Options");
            options.DropDownItems.AddRange(new ToolStripItem[] { fahrenheitItem_, programOnChartItem_, autoUpdateItem_, licenseFileItem_ });
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.AddRange(new ToolStripItem[] { connectButton_, disconnectButton_, new ToolStripSeparator(),
                new ToolStripLabel("Program"), programBox_, readButton_, writeButton_, new ToolStripSeparator(), options });
            programBox_.TextBox.MinimumSize = new Size(60, 0);
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(status_);

            chartControl_.Dock = DockStyle.Fill;
            minMaxControl_.Dock = DockStyle.Bottom;
            Controls.Add(chartControl_);
            Controls.Add(minMaxControl_);
            Controls.Add(toolStrip);
            Controls.Add(statusStrip);

            minMaxControl_.assignChart(chartControl_);
            Chart chart = chartControl_.chart1;
            // ProgramChart draws on the same Chart as the live readings, so program zones and
            // readings share its axes.
            programChart_ = new ProgramChart(ref chart);

            // The connection is created and initialised before the client and the collector are
            // given it.
            connection_ = new ModbusConnection(this);
            connection_.init();
            client_.assignModbusConnection(connection_);
            // The collector is sized to the chart's channel count, so each sample it reports has
            // one value per series.
            dataCollector_.init(connection_, chartControl_.getSeriesCount());

            connectButton_.Click += (s, e) => connect();
            disconnectButton_.Click += (s, e) => { disconnect(); setStatus("Disconnected"); };
            readButton_.Click += (s, e) => readProgram();
            writeButton_.Click += (s, e) => writeProgram();
            // The item's Checked mirrors the current unit (set in cfg__onDataChanged) and is not
            // toggled by the click itself, so a click picks the other unit: checked (°F) gives
            // Celsius.
            fahrenheitItem_.Click += (s, e) => cfg_.setTemperatureUnit(fahrenheitItem_.Checked ? Temperature.Unit.Celsius : Temperature.Unit.Fahrenheit);
            programOnChartItem_.Click += (s, e) => cfg_.setProgramOnChart(!cfg_.getProgramOnChart());
            autoUpdateItem_.Click += (s, e) => cfg_.setProgramAutoUpdate(!cfg_.getProgramAutoUpdate());
            licenseFileItem_.Click += (s, e) => chooseLicenseFile();
            // These handlers are added after each item's own, and handlers run in the order they
            // were added, so cfg_.update() runs after the setting has changed.
            foreach (ToolStripItem item in options.DropDownItems)
                item.Click += (s, e) => cfg_.update();

            client_.onReadDeviceIdentification += client__onReadDeviceIdentification;
            client_.onFileReadDone += client__onFileReadDone;
            client_.onFileWriteDone += (s, e) => setStatus(e.info_.reply_ == ServerReply.NORMAL_REPLY ? "Program written" : "Program not written");
            client_.onTranslateExceptionCode += (s, e) => setStatus("Oven: " + e.text_);
            dataCollector_.onAdcData += dataCollector__onAdcData;
            // With auto update on, each program change is written straight back to programFile_.
            programChart_.onProgramChanged += (s, e) => { if (cfg_.getProgramAutoUpdate()) writeProgram(); };
            cfg_.onDataChanged += cfg__onDataChanged;
            // Collection stops and the connection closes before the connection object exits.
            FormClosed += (s, e) => { disconnect(); connection_.exit(); };

            // Applies the stored settings once at startup, so the views and menu checks match the
            // configuration before any change.
            cfg__onDataChanged(cfg_, EventArgs.Empty);
        }

        private void setStatus(string aText)
        {
            status_.Text = aText;
        }

        internal void connect()
        {
            // Only the first device is used; with none found, nothing is opened.
            if (connection_.getNumberOfDevices() == 0)
            {
                setStatus("No oven found");
                return;
            }
            connection_.setDeviceId(0);
            if (!connection_.open())
            {
                setStatus("The oven cannot be opened");
                return;
            }
            setStatus("Checking the license…");
            // The answer arrives later in client__onReadDeviceIdentification; until it passes, no
            // data is collected and no program is read.
            client_.readDeviceIdentification(DeviceId.SPECIFIC, ObjectId.SERIAL_NUMBER);
        }

        internal void disconnect()
        {
            // The collector is stopped before the connection closes. close is skipped when not
            // connected, so disconnect can run on form close whether or not a session exists.
            dataCollector_.stop();
            if (connection_.isConnected())
                connection_.close();
        }

        /// <summary>
        /// Checks the license file against the oven's serial number. Anything but PASS is shown on
        /// the status line and closes the connection.
        /// </summary>
        private void client__onReadDeviceIdentification(object sender, ReadDeviceIdentificationEventArgs e)
        {
            string failure;
            try
            {
                // These cases are thrown as InvalidDataException so the catch below shows their
                // message.
                if (e.info_.reply_ != ServerReply.NORMAL_REPLY || e.objectList_.Count == 0)
                    throw new InvalidDataException("no serial number");
                // The first size_ characters of object 0 are parsed, so "1234" gives serial 1234.
                // Non-numeric text or a value above 65535 throws FormatException or
                // OverflowException, and the status then shows only the exception type name.
                UInt16 serial = UInt16.Parse(new string(e.objectList_[0].string_, 0, e.objectList_[0].size_));
                LicenseKey key = new LicenseKey();
                // The file stream is closed before validation starts.
                using (FileStream file = File.OpenRead(cfg_.getLicenseKeyPath()))
                {
                    key.load(file);
                }
                // The device is described by the configured oven type and version plus the serial
                // read from the oven.
                key.setDevice(new LicenseKey.Device((UInt16)cfg_.getOvenType(), (UInt16)cfg_.getOvenVersion(), serial));
                LicenseKey.ValidationResult result = key.validateAny();
                if (result == LicenseKey.ValidationResult.PASS)
                {
                    startSession();
                    return;
                }
                // Any result other than PASS is shown by its enum name, as in "License: <name>".
                failure = result.ToString();
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                failure = "file not found";
            }
            catch (Exception ex)
            {
                // Only InvalidDataException messages are shown; other exceptions show their type
                // name.
                failure = ex is InvalidDataException ? ex.Message : ex.GetType().Name;
            }
            setStatus("License: " + failure);
            // Every failure path ends here, so a failed check always leaves the oven disconnected.
            disconnect();
        }

        /// <summary>
        /// Runs once the license check has passed: everything behind the check begins here.
        /// </summary>
        internal void startSession()
        {
            setStatus("Connected");
            // Old points are cleared before collectStart_ is reset, so the new session's plot
            // starts at time zero.
            chartControl_.clearData();
            collectStart_ = DateTime.Now;
            dataCollector_.start();
            readProgram();
        }

        /// <summary>
        /// Readings are drawn at the time since collecting started, on the axis the program's
        /// zones use. Replies reach the clients on the window's thread, and addData copies the
        /// values.
        /// </summary>
        private void dataCollector__onAdcData(object sender, DataCollector.AdcEventArgs e)
        {
            // The X value is DateTime(0) plus the elapsed time, so a reading 90 s after the start
            // plots at 00:01:30 on the time axis.
            chartControl_.addData(new DateTime(0) + (e.timeStamp_ - collectStart_), e.adc_);
        }

        internal void readProgram()
        {
            uint id;
            // An empty box selects the direct program, and a number is mapped to its file.
            // programFile_ is updated before the connection check, so a later Write targets this
            // file even if this read was refused.
            if (programBox_.Text.Trim().Length == 0)
                programFile_ = (UInt16)OvenTools.FILE_DIRECT_PROGRAM;
            else if (uint.TryParse(programBox_.Text, out id))
                programFile_ = (UInt16)OvenTools.programIdToFile(id);
            else
            {
                setStatus("Program: a number, or empty for the direct program");
                return;
            }
            if (!connection_.isConnected())
            {
                setStatus("Not connected");
                return;
            }
            // Reads the whole program area from offset 0; the result arrives in
            // client__onFileReadDone.
            client_.readFile(programFile_, 0, OvenTools.MAX_PROGRAM_SIZE);
        }

        private void client__onFileReadDone(object sender, ModbusClientExt.FileEventArgs e)
        {
            try
            {
                if (e.info_.reply_ != ServerReply.NORMAL_REPLY)
                    throw new InvalidDataException("no reply");
                // fromRegisters throws InvalidDataException for an unknown kind, and its message
                // ends up in the status.
                programChart_.assignProgram(Prg.Program.fromRegisters(e.regValues));
                setStatus("Program read from file " + e.fileID);
            }
            catch (Exception ex)
            {
                setStatus("Program not read: " + ex.Message);
            }
        }

        internal void writeProgram()
        {
            // A missing program and a closed connection both stop the write here.
            if (programChart_.getProgram() == null || !connection_.isConnected())
            {
                setStatus("No program read");
                return;
            }
            // Writes back to programFile_, the file of the last read attempt, padded to the full
            // program size. The outcome arrives through onFileWriteDone.
            client_.sendFile(programFile_, 0, programChart_.getProgram().toRegisters(), OvenTools.MAX_PROGRAM_SIZE);
        }

        private void chooseLicenseFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "License files (*.lic)|*.lic|All files|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    cfg_.setLicenseKeyPath(dialog.FileName);
            }
        }

        /// <summary>
        /// Runs at startup and on every configuration change, pushing the unit and program display
        /// settings to all three views before updating the menu checks.
        /// </summary>
        private void cfg__onDataChanged(object sender, EventArgs e)
        {
            Temperature.Unit unit = cfg_.getTemperatureUnit();
            programChart_.setTemperatureUnit(unit);
            minMaxControl_.setTemperatureUnit(unit);
            chartControl_.setTemperatureUnit(unit);
            if (cfg_.getProgramOnChart())
                programChart_.enableProgram();
            else
                programChart_.disableProgram();
            fahrenheitItem_.Checked = unit == Temperature.Unit.Fahrenheit;
            programOnChartItem_.Checked = cfg_.getProgramOnChart();
            autoUpdateItem_.Checked = cfg_.getProgramAutoUpdate();
        }
    }
}
