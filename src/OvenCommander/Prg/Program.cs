/*
 * Converts oven program files between register arrays and typed zone lists. fromRegisters picks a
 * subclass from register 0 and lets it parse the number of zones given in register 1. toRegisters
 * builds a zeroed array of MAX_PROGRAM_SIZE / 2 registers and writes the kind. It then lets the
 * subclass fill its zones and stores the returned count in register 1. One-temperature zones take
 * two registers and two-temperature zones three, both starting at ZONES_BEGIN.
 */
using System;
using System.IO;

namespace OvenCommander.Prg
{
    /// <summary>
    /// A program file of the oven: OvenTools.MAX_PROGRAM_SIZE bytes of 16-bit registers. Register
    /// 0 is the kind, register 1 the zone count, and the zones start after the header. Times are
    /// seconds, temperatures tenths of a degree Celsius.
    /// </summary>
    public abstract class Program
    {
        /// <summary>
        /// The header size is in bytes, so it is halved to get the first zone register.
        /// </summary>
        protected const int ZONES_BEGIN = OvenTools.MAX_PROGRAM_HEADER_SIZE / 2;

        private UInt16 kind_;

        protected Program(UInt16 aKind)
        {
            kind_ = aKind;
        }

        public static Program fromRegisters(UInt16[] aRegisters)
        {
            Program program;
            // Only kinds 0 to 3 are known; any other value throws InvalidDataException before any
            // zone is read.
            switch (aRegisters[0])
            {
                case 0: program = new ProgramErased(); break;
                case 1: program = new ProgramOneTemp(); break;
                case 2: program = new ProgramTwoTemp(); break;
                case 3: program = new ProgramTwoTempWithoutFastCool(); break;
                default: throw new InvalidDataException("Unknown program kind " + aRegisters[0]);
            }
            // The count is not checked against the array, so a count whose zones run past its end
            // throws IndexOutOfRangeException.
            program.readZones(aRegisters, aRegisters[1]);
            return program;
        }

        public UInt16[] toRegisters()
        {
            // The size constant is in bytes, hence the halving. Registers past the last zone stay
            // 0.
            UInt16[] registers = new UInt16[OvenTools.MAX_PROGRAM_SIZE / 2];
            registers[0] = kind_;
            // The subclass writes its zones first, and its return value becomes the stored count.
            registers[1] = (UInt16)writeZones(registers);
            return registers;
        }

        protected abstract void readZones(UInt16[] aRegisters, int aCount);

        /// <summary>
        /// Returns the zone count.
        /// </summary>
        protected abstract int writeZones(UInt16[] aRegisters);

        protected static T[] readTwoTempZones<T>(UInt16[] aRegisters, int aCount) where T : ProgramZones_T1.Zone, new()
        {
            T[] zones = new T[aCount];
            for (int i = 0; i < aCount; i++)
            {
                // Zone i occupies three registers from ZONES_BEGIN + 3i, so zone 2 uses
                // ZONES_BEGIN + 6 to + 8.
                int r = ZONES_BEGIN + i * 3;
                // The new() constraint lets one helper build either zone type, and the Zone base
                // supplies the three fields.
                zones[i] = new T { time_ = aRegisters[r], front_ = aRegisters[r + 1], rear_ = aRegisters[r + 2] };
            }
            return zones;
        }

        protected static int writeTwoTempZones(UInt16[] aRegisters, ProgramZones_T1.Zone[] aZones)
        {
            for (int i = 0; i < aZones.Length; i++)
            {
                int r = ZONES_BEGIN + i * 3;
                aRegisters[r] = (UInt16)aZones[i].time_;
                aRegisters[r + 1] = (UInt16)aZones[i].front_;
                aRegisters[r + 2] = (UInt16)aZones[i].rear_;
            }
            return aZones.Length;
        }
    }

    public class ProgramErased : Program
    {
        public ProgramErased() : base(0) { }

        /// <summary>
        /// An erased program has no zones, so the stored count is ignored.
        /// </summary>
        protected override void readZones(UInt16[] aRegisters, int aCount) { }

        protected override int writeZones(UInt16[] aRegisters)
        {
            // A count of 0 leaves every register after the header at 0.
            return 0;
        }
    }

    /// <summary>
    /// Zones as (time, temperature) register pairs.
    /// </summary>
    public class ProgramOneTemp : Program
    {
        public class Zone
        {
            public int temp_;
            public int time_;
        }

        public Zone[] zones_ = new Zone[0];

        public ProgramOneTemp() : base(1) { }

        protected override void readZones(UInt16[] aRegisters, int aCount)
        {
            zones_ = new Zone[aCount];
            for (int i = 0; i < aCount; i++)
            {
                // Zone i is the pair at ZONES_BEGIN + 2i, time first. Registers are unsigned, so
                // every value read lies in 0 to 65535.
                zones_[i] = new Zone { time_ = aRegisters[ZONES_BEGIN + i * 2], temp_ = aRegisters[ZONES_BEGIN + i * 2 + 1] };
            }
        }

        protected override int writeZones(UInt16[] aRegisters)
        {
            for (int i = 0; i < zones_.Length; i++)
            {
                // The casts keep only the low 16 bits, so a time of 70000 is stored as 4464 and a
                // temperature of -5 as 65531.
                aRegisters[ZONES_BEGIN + i * 2] = (UInt16)zones_[i].time_;
                aRegisters[ZONES_BEGIN + i * 2 + 1] = (UInt16)zones_[i].temp_;
            }
            return zones_.Length;
        }
    }

    /// <summary>
    /// Zones as (time, front, rear) register triples.
    /// </summary>
    public class ProgramTwoTemp : Program
    {
        public ProgramZones_T1.Zone[] zones_ = new ProgramZones_T1.Zone[0];

        public ProgramTwoTemp() : base(2) { }

        protected override void readZones(UInt16[] aRegisters, int aCount)
        {
            // Kinds 2 and 3 share this triple layout and differ only in the zone type they are
            // read into.
            zones_ = readTwoTempZones<ProgramZones_T1.Zone>(aRegisters, aCount);
        }

        protected override int writeZones(UInt16[] aRegisters)
        {
            return writeTwoTempZones(aRegisters, zones_);
        }
    }

    /// <summary>
    /// The layout of ProgramTwoTemp under its own kind.
    /// </summary>
    public class ProgramTwoTempWithoutFastCool : Program
    {
        public ProgramZones_T2.Zone[] zones_ = new ProgramZones_T2.Zone[0];

        public ProgramTwoTempWithoutFastCool() : base(3) { }

        protected override void readZones(UInt16[] aRegisters, int aCount)
        {
            zones_ = readTwoTempZones<ProgramZones_T2.Zone>(aRegisters, aCount);
        }

        protected override int writeZones(UInt16[] aRegisters)
        {
            return writeTwoTempZones(aRegisters, zones_);
        }
    }
}
