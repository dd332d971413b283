using System;
using OvenCommander;
using OvenCommander.Prg;
using Xunit;

namespace OvenCommander.Tests
{
    public class ProgramCodecTests
    {
        [Fact]
        public void ErasedKindDecodesAsProgramErased()
        {
            Assert.IsType<ProgramErased>(Prg.Program.fromRegisters(new UInt16[OvenTools.MAX_PROGRAM_SIZE / 2]));
        }
    }
}
