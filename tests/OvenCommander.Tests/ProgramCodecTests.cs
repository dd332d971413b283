/*
 * Round-trip tests for the program codec: a full-size register array is built by hand,
 * `Program.fromRegisters` must return the subtype selected by the first word, and `toRegisters`
 * must reproduce every word.
 */
using System;
using OvenCommander.Prg;
using Xunit;

namespace OvenCommander.Tests
{
    public class ProgramCodecTests
    {
        /// <summary>
        /// Puts the first two values in words 0 and 1 and copies the rest from the word index at
        /// the end of the header, leaving every other word zero. Needs at least two arguments.
        /// </summary>
        private static UInt16[] registers(params UInt16[] aHeadAndZones)
        {
            UInt16[] registers = new UInt16[OvenTools.MAX_PROGRAM_SIZE / 2];
            registers[0] = aHeadAndZones[0];
            registers[1] = aHeadAndZones[1];
            Array.Copy(aHeadAndZones, 2, registers, OvenTools.MAX_PROGRAM_HEADER_SIZE / 2, aHeadAndZones.Length - 2);
            return registers;
        }

        [Fact]
        public void EachKindRoundTripsThroughTheRegisters()
        {
            // One-temperature zones are pairs of time then temperature, so 60 and 2450 form zone
            // 1.
            UInt16[] oneTemp = registers(1, 2, 90, 1500, 60, 2450);
            ProgramOneTemp one = Assert.IsType<ProgramOneTemp>(Prg.Program.fromRegisters(oneTemp));
            Assert.Equal(2450, one.zones_[1].temp_);
            Assert.Equal(60, one.zones_[1].time_);
            // Array equality compares every element, so the zero padding must also survive the
            // round trip.
            Assert.Equal(oneTemp, one.toRegisters());

            // Two-temperature zones are triples of time, front and rear.
            UInt16[] twoTemp = registers(2, 2, 90, 1500, 1450, 45, 2450, 2400);
            ProgramTwoTemp two = Assert.IsType<ProgramTwoTemp>(Prg.Program.fromRegisters(twoTemp));
            Assert.Equal(45, two.zones_[1].time_);
            Assert.Equal(2450, two.zones_[1].front_);
            Assert.Equal(2400, two.zones_[1].rear_);
            Assert.Equal(twoTemp, two.toRegisters());

            UInt16[] withoutFastCool = registers(3, 1, 30, 1000, 900);
            ProgramTwoTempWithoutFastCool three = Assert.IsType<ProgramTwoTempWithoutFastCool>(Prg.Program.fromRegisters(withoutFastCool));
            Assert.Equal(900, three.zones_[0].rear_);
            Assert.Equal(withoutFastCool, three.toRegisters());
        }

        [Fact]
        public void ErasedKindDecodesAsProgramErased()
        {
            // Kind 0 with no zones decodes as erased and re-encodes to the same all-zero array.
            UInt16[] erased = registers(0, 0);
            Assert.Equal(erased, Assert.IsType<ProgramErased>(Prg.Program.fromRegisters(erased)).toRegisters());
        }
    }
}
