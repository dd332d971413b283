/*
 * Checks that AppCfg keeps its settings in the current user's registry key. A first start writes
 * default values, changed settings are read back at the next start, and stored temperature limits
 * are used only while rVersion is 51. Limits clamps values into its range. restart() simulates a
 * new program start, and the first test deletes the key at its end so the next run sees a first
 * start again.
 */
using System.Reflection;
using Microsoft.Win32;
using OvenCommander.Prg;
using OvenCommander.Tools;
using Xunit;

namespace OvenCommander.Tests
{
    public class AppCfgTests
    {
        private const string KEY = @"Software\Lanvilin\Oven Commander\1.0";

        /// <summary>
        /// AppCfg as the next start reads it.
        /// </summary>
        private static AppCfg restart()
        {
            // Clearing the private static obj_ before init() makes each call rebuild AppCfg from
            // the registry, which is how the tests see what a later start would read.
            typeof(AppCfg).GetField("obj_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            AppCfg.init();
            return AppCfg.instance();
        }

        [Fact]
        public void FirstStartWritesTheDefaultsAndSettingsHoldAtTheNextStart()
        {
            // Passing false means no exception is thrown when the key is already gone, so the test
            // always begins as a first start.
            Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
            AppCfg cfg = restart();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                // The values are stored as QWORD, so GetValue returns long and the expected values
                // must be 51L, 0L and 1L. A stored 0 is read back as Celsius below.
                Assert.Equal(51L, key.GetValue("rVersion"));
                Assert.Equal(0L, key.GetValue("Temperature unit"));
                Assert.Equal(1L, key.GetValue("Program auto update"));
                Assert.EndsWith(@"\Oven Commander\License\key.lic", (string)key.GetValue("License path"));
            }
            Assert.Equal(Temperature.Unit.Celsius, cfg.getTemperatureUnit());

            cfg.setTemperatureUnit(Temperature.Unit.Fahrenheit);
            cfg.setProgramAutoUpdate(false);
            cfg.setLicenseKeyPath("/tmp/oven.lic");
            cfg = restart();
            Assert.Equal(Temperature.Unit.Fahrenheit, cfg.getTemperatureUnit());
            Assert.False(cfg.getProgramAutoUpdate());
            Assert.Equal("/tmp/oven.lic", cfg.getLicenseKeyPath());

            Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
            restart();
        }

        [Fact]
        public void StoredLimitsHoldOnlyWhileRVersionIs51()
        {
            AppCfg cfg = restart();
            cfg.setTemperatureLimits(new Limits<TypeTemp>(new Limits<TypeTemp>.LimitsData(30, 300)));
            Assert.Equal(300, (int)restart().tempLimits().max());

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY, true))
            {
                // Lowering rVersion to 50 makes the next start ignore the stored 30..300 limits
                // and fall back to AppCfg.Defaults.
                key.SetValue("rVersion", 50, RegistryValueKind.QWord);
            }
            cfg = restart();
            Assert.Equal((int)AppCfg.Defaults.maxTempLimit, (int)cfg.tempLimits().max());
            Assert.Equal((int)AppCfg.Defaults.minTempLimit, (int)cfg.tempLimits().min());
        }

        [Fact]
        public void LimitsClampIntoTheirRange()
        {
            Limits<TypeTime> limits = new Limits<TypeTime>(new Limits<TypeTime>.LimitsData(5, 3600));
            // A value below the range, 1, becomes 5; 90 lies inside and stays; 4000 is above the
            // range and becomes 3600.
            Assert.Equal(5, (int)limits.limit(1));
            Assert.Equal(90, (int)limits.limit(90));
            Assert.Equal(3600, (int)limits.limit(4000));
        }
    }
}
