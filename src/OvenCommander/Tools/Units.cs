namespace OvenCommander.Tools
{
    public static class Temperature
    {
        /// <summary>
        /// Celsius is 0, as AppCfg stores it.
        /// </summary>
        public enum Unit
        {
            Celsius,
            Fahrenheit
        }

        public static double convertToFahrenheit(double aCelsius)
        {
            return aCelsius * 9 / 5 + 32;
        }

        /// <summary>
        /// A difference scales without the offset: 10 °C apart is 18 °F apart.
        /// </summary>
        public static double convertDiffToFahrenheit(double aCelsiusDiff)
        {
            return aCelsiusDiff * 9 / 5;
        }
    }

    /// <summary>
    /// Converts a temperature shown in the display unit back into the base unit.
    /// </summary>
    public class TempUnit
    {
        private Temperature.Unit base_;
        private Temperature.Unit display_;

        public TempUnit(Temperature.Unit aBase, Temperature.Unit aDisplay)
        {
            base_ = aBase;
            display_ = aDisplay;
        }

        public double toBaseConvert(double aValue)
        {
            if (base_ == display_)
                return aValue;
            if (base_ == Temperature.Unit.Celsius)
                return (aValue - 32) * 5 / 9;
            return Temperature.convertToFahrenheit(aValue);
        }
    }

    public static class Flow
    {
        public enum Unit
        {
            LPM,
            CFH
        }
    }

    public static class Oven
    {
        public enum Type
        {
            X_Reflow306LF
        }

        public enum Version
        {
            LF_AC
        }

        public static Type toType(long aValue)
        {
            return (Type)aValue;
        }

        public static Version toVersion(long aValue)
        {
            return (Version)aValue;
        }
    }
}
