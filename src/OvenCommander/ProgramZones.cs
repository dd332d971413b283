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
}
