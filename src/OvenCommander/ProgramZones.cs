namespace OvenCommander
{
    public class ProgramZones
    {

        /// <summary>
        /// UNKNOWN is 0, the value of an unset ZoneType. The others follow in listed order, so
        /// reordering them changes their values.
        /// </summary>
        public enum ZoneType
        {
            UNKNOWN = 0,
            STD,
            N2,
            PREHEAT_1,
            PREHEAT_2,
            SOAK,
            REFLOW,
            COOL,
            FAST_COOL
        }


    }

    /// <summary>
    /// Zones of a two-temperature program. Temperatures are tenths of a degree Celsius, time is
    /// seconds.
    /// </summary>
    public class ProgramZones_T1
    {
        public class Zone
        {
            public int front_;
            public int rear_;
            public int time_;
        }
    }

    /// <summary>
    /// Zones of a two-temperature program without fast cooling.
    /// </summary>
    public class ProgramZones_T2
    {
        public class Zone : ProgramZones_T1.Zone
        {
        }
    }
}
