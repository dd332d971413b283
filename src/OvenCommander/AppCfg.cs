/*
 * Keeps the application's settings as a single shared object backed by the current user's Windows
 * registry. Before anything calls instance(), init() must run once; it builds the object, whose
 * setup opens or creates the settings key. Setup then reads each value, and any value that is
 * absent is written back with its default. Limit ranges sit in a Limits subkey and are reset to
 * the defaults whenever the stored rVersion marker is missing or is not 51. Each setter writes to
 * the registry first and then updates the in-memory copy that the getters return. Listeners are
 * told of changes only when a caller invokes update().
 */
using System;
using OvenCommander.Tools;

namespace OvenCommander
{
    public class AppCfg
    {
        /// <summary>
        /// The single shared instance; it stays null until init() runs.
        /// </summary>
        private static AppCfg obj_;

        public const bool SECURITY_SETTINGS_ENABLED = false;

        /// <summary>
        /// init() must be executed first
        /// </summary>
        /// <returns></returns>
        public static AppCfg instance() { return obj_; }

        /// <summary>
        /// Creates the shared instance and throws if one already exists, so a second call fails
        /// instead of replacing the settings other code already holds. Any registry failure in the
        /// constructor comes out of this call as an exception.
        /// </summary>
        public static void init()
        {
            if(obj_ != null)
            {
                throw new Exception("AppCfg already exist");
            }
            obj_ = new AppCfg();
        }

        /// <summary>
        /// Fallback ranges written to the registry the first time the limits are set up and
        /// whenever a reset is forced. These are mutable static fields, so a change made before
        /// init() affects the values that get stored. For example, with no stored values the
        /// temperature range becomes 20..450.
        /// </summary>
        public class Defaults
        {
            public static Prg.TypeTemp minTempLimit = 20;
            public static Prg.TypeTemp maxTempLimit = 450;
            public static Prg.TypeTime minTimeLimit = 5;
            public static Prg.TypeTime maxTimeLimit = 3600;
            public static Prg.TypeFlow minFlowLimit = 0;
            public static Prg.TypeFlow maxFlowLimit = 1000;
            public static Prg.TypeN2 minN2Limit = 0;
            public static Prg.TypeN2 maxN2Limit = 100;
            public static byte minZonesCnt = 2;
            public static byte maxZonesCnt = 9;
        }

        /// <summary>
        /// The settings key lives under HKEY_CURRENT_USER, so each Windows user has separate
        /// settings. The limits use a subkey of it.
        /// </summary>
        private const string regPath = @"Software\Lanvilin\Oven Commander\1.0";
        private const string regPathLimits = regPath + @"\Limits";

        private const string TEMPERATURE_UNIT = "Temperature unit";
        const string R_VERSION = "rVersion";

        private const string FLOW_UNIT = "Flow unit";

        const string PROGRAM_ON_CHART = "Program on chart";
        const string PROGRAM_AUTO_UPDATE = "Program auto update";
        const string LICENSE_PATH = "License path";
        const string OVEN_TYPE = "Oven type";
        const string OVEN_VERSION = "Oven version";

        const string LIMITS_TEMP_MIN = "TemperatureMin";
        const string LIMITS_TEMP_MAX = "TemperatureMax";
        const string LIMITS_TIME_MIN = "TimeMin";
        const string LIMITS_TIME_MAX = "TimeMax";
        const string LIMITS_FLOW_MIN = "FlowMin";
        const string LIMITS_FLOW_MAX = "FlowMax";
        const string LIMITS_N2_MIN = "N2Min";
        const string LIMITS_N2_MAX = "N2Max";
        const string LIMITS_ZONES_CNT_MIN = "ZonesCntMin";
        const string LIMITS_ZONES_CNT_MAX = "ZonesCntMax";

        private Temperature.Unit temperatureUnit_;
        private Flow.Unit      flowUnit_;
        private bool programOnChart_;
        private bool programAutoUpdate_;
        private Oven.Type ovenType_;
        private Oven.Version ovenVersion_;

        private string licensePath_ = "";

        const Temperature.Unit DEFAULT_TEMP_UNIT = Temperature.Unit.Celsius;
        const Flow.Unit DEFAULT_FLOW_UNIT = Flow.Unit.LPM;
        const bool DEFAULT_PROGRAM_ON_CHART = true;
        const bool DEFAULT_PROGRAM_AUTO_UPDATE = true;
        const Oven.Type DEFAULT_OVEN_TYPE = Oven.Type.X_Reflow306LF;
        const Oven.Version DEFAULT_OVEN_VERSION = Oven.Version.LF_AC;

        /// <summary>
        /// Both keys are opened for writing so that setters can save values in place. The setters
        /// check them for null before they write.
        /// </summary>
        private Microsoft.Win32.RegistryKey register_;
        private Microsoft.Win32.RegistryKey registerLimits_;
        private Limits<Prg.TypeTemp> limitsTemp_;
        private Limits<Prg.TypeTime> limitsTime_;
        private Limits<Prg.TypeFlow> limitsFlow_;
        private Limits<Prg.TypeN2>   limitsN2_;
        private Limits<byte>      limitsZones_;

        /// <summary>
        /// Every exception raised while reading or creating keys is replaced by one generic
        /// message, so the original exception type and detail are lost to the caller.
        /// </summary>
        private AppCfg()
        {
            try
            {
                Init();
            }
            catch
            {
                throw new Exception("Requested registry access is not allowed");
            }

        }

        /// <summary>
        /// The steps run in order: open or create the key, write any missing values, load the
        /// fields, then set up the limits. The rVersion check must come before InitLimits because
        /// its result decides whether stored limits are overwritten.
        /// </summary>
        private void Init()
        {
            register_ = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, true);
            if (register_ == null)
            {
                register_ = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath);
            }

            // The application version is written only when no value exists, so an existing entry
            // is never updated here.
            if(register_.GetValue("Version") == null)
            {
                register_.SetValue("Version", ApplicationInfo.Version);
            }

            string licensePath = (string)register_.GetValue(LICENSE_PATH);
            if (licensePath == null)
            {
                licensePath = getDefaultLicensePath();
                register_.SetValue(LICENSE_PATH, licensePath);
            }
            licensePath_ = licensePath;

            // Each setting follows the same pattern: when the value is absent, the default is used
            // for this read and is also saved through its setter. Values are stored as QWord, so a
            // present value is cast to long.
            object temperatureUnitObj = register_.GetValue(TEMPERATURE_UNIT);
            if (temperatureUnitObj == null)
            {
                temperatureUnitObj = (long)DEFAULT_TEMP_UNIT;
                setTemperatureUnit(DEFAULT_TEMP_UNIT);
            }
            long temperatureUnit = (long)temperatureUnitObj;
            // Only 0 means Celsius, and any other stored number is read as Fahrenheit. For
            // example, a stored 2 becomes Fahrenheit.
            temperatureUnit_ = (temperatureUnit == 0 ? Temperature.Unit.Celsius : Temperature.Unit.Fahrenheit);

            object flowUnitObj = register_.GetValue(FLOW_UNIT);
            if (flowUnitObj == null)
            {
                flowUnitObj = (long)DEFAULT_FLOW_UNIT;
                setFlowUnit(DEFAULT_FLOW_UNIT);
            }
            long flowUnit = (long)flowUnitObj;
            // The same rule applies to flow: 0 gives LPM and any other number gives CFH.
            flowUnit_ = (flowUnit == 0 ? Flow.Unit.LPM : Flow.Unit.CFH);

            object programOnChartObj = register_.GetValue(PROGRAM_ON_CHART);
            if (programOnChartObj == null)
            {
                programOnChartObj = (long)(DEFAULT_PROGRAM_ON_CHART ? 1 : 0);
                setProgramOnChart(DEFAULT_PROGRAM_ON_CHART);
            }
            // Booleans are stored as numbers, and any value other than zero reads as true.
            programOnChart_ = ((long)programOnChartObj != 0);

            object programAutoUpdateObj = register_.GetValue(PROGRAM_AUTO_UPDATE);
            if (programAutoUpdateObj == null)
            {
                programAutoUpdateObj = (long)(DEFAULT_PROGRAM_AUTO_UPDATE ? 1 : 0);
                setProgramAutoUpdate(DEFAULT_PROGRAM_AUTO_UPDATE);
            }
            programAutoUpdate_ = ((long)programAutoUpdateObj != 0);

            object ovenTypeObj = register_.GetValue(OVEN_TYPE);
            if (ovenTypeObj == null)
            {
                ovenTypeObj = (long)(DEFAULT_OVEN_TYPE);
                setOvenType(DEFAULT_OVEN_TYPE);
            }
            ovenType_ = Oven.toType((long)ovenTypeObj);

            object ovenVersionObj = register_.GetValue(OVEN_VERSION);
            if (ovenVersionObj == null)
            {
                ovenVersionObj = (long)(DEFAULT_OVEN_VERSION);
                setOvenVersion(DEFAULT_OVEN_VERSION);
            }
            ovenVersion_ = Oven.toVersion((long)ovenVersionObj);

            bool overrideLimits = false;

            // The marker must equal exactly 51. If it is missing or holds any other value, 51 is
            // written and every limit pair is reset to Defaults, which replaces any range the user
            // saved earlier.
            object versionObj = register_.GetValue(R_VERSION);
            if ( versionObj == null || (long)versionObj != 51)
            {
                setRVersion(51);
                overrideLimits = true;
            }

            InitLimits(overrideLimits);
        }

        /// <summary>
        /// Loads five min/max pairs from the Limits subkey. A pair is taken from the registry only
        /// when both of its values exist and aOverride is false. Otherwise the setter writes the
        /// Defaults pair and stores it. For example, if TimeMin exists but TimeMax is missing, both
        /// are rewritten as 5 and 3600.
        /// </summary>
        public void InitLimits(bool aOverride)
        {
            registerLimits_ = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPathLimits, true);
            if (registerLimits_ == null)
            {
                registerLimits_ = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPathLimits);
            }

            object limTempMinObj = registerLimits_.GetValue(LIMITS_TEMP_MIN);
            object limTempMaxObj = registerLimits_.GetValue(LIMITS_TEMP_MAX);
            if (limTempMinObj != null && limTempMaxObj != null && !aOverride)
            {
                // Limit values are written as DWord by setLimits, so they come back as int and are
                // cast to the range type.
                limitsTemp_ = new Limits<Prg.TypeTemp>(new Limits<Prg.TypeTemp>.LimitsData((Prg.TypeTemp)(int)limTempMinObj, (Prg.TypeTemp)(int)limTempMaxObj));
            }
            else
            {
                setTemperatureLimits(new Limits<Prg.TypeTemp>(new Limits<Prg.TypeTemp>.LimitsData(Defaults.minTempLimit, Defaults.maxTempLimit)));
            }

            object limTimeMinObj = registerLimits_.GetValue(LIMITS_TIME_MIN);
            object limTimeMaxObj = registerLimits_.GetValue(LIMITS_TIME_MAX);
            if (limTimeMinObj != null && limTimeMaxObj != null && !aOverride)
            {
                limitsTime_ = new Limits<Prg.TypeTime>(new Limits<Prg.TypeTime>.LimitsData((Prg.TypeTime)(int)limTimeMinObj, (Prg.TypeTime)(int)limTimeMaxObj));
            }
            else 
            {
                setTimeLimits(new Limits<Prg.TypeTime>(new Limits<Prg.TypeTime>.LimitsData(Defaults.minTimeLimit, Defaults.maxTimeLimit)));
            }

            object limFlowMinObj = registerLimits_.GetValue(LIMITS_FLOW_MIN);
            object limFlowMaxObj = registerLimits_.GetValue(LIMITS_FLOW_MAX);
            if (limFlowMinObj != null && limFlowMaxObj != null && !aOverride)
            {
                // Flow limits are saved through toRaw(), and on reload the stored int is cast
                // straight to Prg.TypeFlow.
                limitsFlow_ = new Limits<Prg.TypeFlow>(new Limits<Prg.TypeFlow>.LimitsData((Prg.TypeFlow)(int)limFlowMinObj, (Prg.TypeFlow)(int)limFlowMaxObj));
            }
            else 
            {
                setFlowLimits(new Limits<Prg.TypeFlow>(new Limits<Prg.TypeFlow>.LimitsData(Defaults.minFlowLimit, Defaults.maxFlowLimit)));
            }

            object limN2MinObj = registerLimits_.GetValue(LIMITS_N2_MIN);
            object limN2MaxObj = registerLimits_.GetValue(LIMITS_N2_MAX);
            if (limN2MinObj != null && limN2MaxObj != null && !aOverride)
            {
                limitsN2_ = new Limits<Prg.TypeN2>(new Limits<Prg.TypeN2>.LimitsData((Prg.TypeN2)(int)limN2MinObj, (Prg.TypeN2)(int)limN2MaxObj));
            }
            else
            {
                setN2Limits(new Limits<Prg.TypeN2>(new Limits<Prg.TypeN2>.LimitsData(Defaults.minN2Limit, Defaults.maxN2Limit)));
            }

            object limZoneMinObj = registerLimits_.GetValue(LIMITS_ZONES_CNT_MIN);
            object limZoneMaxObj = registerLimits_.GetValue(LIMITS_ZONES_CNT_MAX);
            if (limZoneMinObj != null && limZoneMaxObj != null && !aOverride)
            {
                // Zone counts go through an int-to-byte cast, so a stored value above 255 would
                // wrap around.
                limitsZones_ = new Limits<byte>(new Limits<byte>.LimitsData((byte)(int)limZoneMinObj, (byte)(int)limZoneMaxObj));
            }
            else
            {
                setZonesLimits(new Limits<byte>(new Limits<byte>.LimitsData(Defaults.minZonesCnt, Defaults.maxZonesCnt)));
            }
        }

        /// <summary>
        /// No setter raises this event. A caller must call update() after changing settings so that
        /// listeners refresh.
        /// </summary>
        public event EventHandler onDataChanged;
        public void update()
        {
            if (onDataChanged != null)
            {
                onDataChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The finalizer closes only the main key, and it runs whenever the garbage collector
        /// decides, not at a fixed point.
        /// </summary>
        ~AppCfg()
        {
            if (register_ != null)
            {
                register_.Close();
            }
        }

        public string getLicenseKeyPath() {return  licensePath_; }

        public Temperature.Unit getTemperatureUnit()
        {
            return temperatureUnit_;
        }

        /// <summary>
        /// The registry value is written first, and only when the key is open. The field is set
        /// either way, so the in-memory value can differ from what is stored.
        /// </summary>
        public void setTemperatureUnit(Temperature.Unit aUnit)
        {
            if (register_ != null)
            {
                // Celsius is saved as 0 and any other unit as 1, which matches the way Init reads
                // the value back.
                int unitInt = (aUnit == Temperature.Unit.Celsius ? 0 : 1);
                register_.SetValue(TEMPERATURE_UNIT, unitInt, Microsoft.Win32.RegistryValueKind.QWord);
            }
            temperatureUnit_ = aUnit;
        }

        public Flow.Unit getFlowUnit()
        {
            return flowUnit_;
        }

        public void setFlowUnit(Flow.Unit aUnit)
        {
            if (register_ != null)
            {
                int unitInt = ( aUnit == Flow.Unit.LPM ? 0 : 1 );
                register_.SetValue(FLOW_UNIT, unitInt, Microsoft.Win32.RegistryValueKind.QWord);
            }
            flowUnit_ = aUnit;
        }

        public bool getProgramOnChart()
        {
            return programOnChart_;
        }
        /// <summary>
        /// The bool is passed with the QWord kind, so the registry API converts it to a number,
        /// which Init then reads as 0 or not 0.
        /// </summary>
        public void setProgramOnChart(bool aValue)
        {
            if (register_ != null)
            {
                register_.SetValue(PROGRAM_ON_CHART, aValue, Microsoft.Win32.RegistryValueKind.QWord);
            }
            programOnChart_ = aValue;
        }
        public bool getProgramAutoUpdate()
        {
            return programAutoUpdate_;
        }
        public void setProgramAutoUpdate(bool aValue)
        {
            if (register_ != null)
            {
                register_.SetValue(PROGRAM_AUTO_UPDATE, aValue, Microsoft.Win32.RegistryValueKind.QWord);
            }
            programAutoUpdate_ = aValue;
        }

        /// <summary>
        /// The enum is stored as a QWord number. Init turns it back through Oven.toType.
        /// </summary>
        public void setOvenType(Oven.Type aValue)
        {
            if (register_ != null)
            {
                register_.SetValue(OVEN_TYPE, aValue, Microsoft.Win32.RegistryValueKind.QWord);
            }
            ovenType_ = aValue;
        }
        public Oven.Type getOvenType()
        {
            return ovenType_;
        }

        public void setOvenVersion(Oven.Version aValue)
        {
            if (register_ != null)
            {
                register_.SetValue(OVEN_VERSION, aValue, Microsoft.Win32.RegistryValueKind.QWord);
            }
            ovenVersion_ = aValue;
        }
        public Oven.Version getOvenVersion()
        {
            return ovenVersion_;
        }

        /// <summary>
        /// Only the marker checked during setup is written here, and no field is kept. Writing 51
        /// stops the next start from resetting the limits.
        /// </summary>
        public void setRVersion(int aValue)
        {
            if (register_ != null)
            {
                register_.SetValue(R_VERSION, aValue, Microsoft.Win32.RegistryValueKind.QWord);
            }
        }

        /// <summary>
        /// Saves both ends of a range as DWord values, which InitLimits reads back as int. If the
        /// limits key is not open, nothing is saved, but callers still update their fields.
        /// </summary>
        private void setLimits(int aMin, int aMax, string aMinStr, string aMaxStr)
        {
            if (registerLimits_ != null)
            {
                registerLimits_.SetValue(aMinStr, aMin, Microsoft.Win32.RegistryValueKind.DWord);
                registerLimits_.SetValue(aMaxStr, aMax, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Saves the range before storing it, so the stored range and the field agree when the key
        /// is open.
        /// </summary>
        public void setTemperatureLimits( Limits<Prg.TypeTemp> aLimits)
        {
            setLimits((int)aLimits.min(), (int)aLimits.max(), LIMITS_TEMP_MIN, LIMITS_TEMP_MAX);
            limitsTemp_ = aLimits;
        }
        public void setTimeLimits( Limits<Prg.TypeTime> aLimits)
        {
            setLimits((int)aLimits.min(), (int)aLimits.max(), LIMITS_TIME_MIN, LIMITS_TIME_MAX);
            limitsTime_ = aLimits;
        }
        public void setFlowLimits( Limits<Prg.TypeFlow> aLimits)
        {
            setLimits(aLimits.min().toRaw(), aLimits.max().toRaw(), LIMITS_FLOW_MIN, LIMITS_FLOW_MAX);
            limitsFlow_ = aLimits;
        }
        public void setN2Limits(Limits<Prg.TypeN2> aLimits)
        {
            setLimits((int)aLimits.min(), (int)aLimits.max(), LIMITS_N2_MIN, LIMITS_N2_MAX);
            limitsN2_ = aLimits;
        }
        public void setZonesLimits( Limits<byte> aLimits)
        {
            setLimits(aLimits.min(), aLimits.max(), LIMITS_ZONES_CNT_MIN, LIMITS_ZONES_CNT_MAX);
            limitsZones_ = aLimits;
        }

        public Limits<Prg.TypeTemp> tempLimits() { return limitsTemp_; }
        public Limits<Prg.TypeTime> timeLimits() { return limitsTime_; }
        public Limits<Prg.TypeFlow> flowLimits() { return limitsFlow_; }
        public Limits<Prg.TypeN2>   n2Limits()   { return limitsN2_;   }
        public Limits<byte>      zoneLimits()   { return limitsZones_; }

        /// <summary>
        /// Builds the default path under the machine-wide application data folder, such as
        /// ProgramData on current Windows versions. It is used only when no path is stored.
        /// </summary>
        private string getDefaultLicensePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Oven Commander\License\key.lic";
        }

        /// <summary>
        /// A null path is ignored. Unlike the other setters, the field changes only when the key is
        /// open, so the value returned always matches what was written.
        /// </summary>
        public void setLicenseKeyPath(string aPath)
        {
            if (aPath == null)
            { return; }

            if (register_ != null)
            {
                register_.SetValue(LICENSE_PATH, aPath);
                licensePath_ = aPath;
            }
        }
    }
}
