/*
 * Tests the License library: the Rc6 cipher against a known vector, and how LicenseKey loads and
 * validates files.
 */
using System;
using System.IO;
using License;
using Xunit;

namespace OvenCommander.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void Rc6DecryptsThePapersFirstTestVector()
        {
            License.Tools.Rc6 rc6 = new License.Tools.Rc6();
            rc6.setKey(new byte[16], 128, License.Tools.Rc6.dir_flag.both);
            byte[] cipher = { 0x8f, 0xc3, 0xa5, 0x36, 0x56, 0xb1, 0xf7, 0x78, 0xc1, 0x29, 0xdf, 0x4e, 0x98, 0x48, 0xa4, 0x1e };
            byte[] plain = new byte[16];
            rc6.decrypt(cipher, plain);
            Assert.Equal(new byte[16], plain);
        }

        [Fact]
        public void FileWithAWrongTagIsAReadError()
        {
            // Sixty-four zero bytes lack the file's expected tag, so load throws
            // LicenseKey.ReadError.
            Assert.Throws<LicenseKey.ReadError>(() => new LicenseKey().load(new MemoryStream(new byte[64])));
        }

        [Fact]
        public void SavedFileWithoutKeysValidatesFail()
        {
            MemoryStream file = new MemoryStream();
            new LicenseKey().save(file);
            // save leaves the stream at its end, so it is rewound before load reads it.
            file.Position = 0;

            LicenseKey key = new LicenseKey();
            key.load(file);
            key.setDevice(new LicenseKey.Device(0, 0, 4711));
            // A key that was saved with no entries validates as FAIL for the device.
            Assert.Equal(LicenseKey.ValidationResult.FAIL, key.validateAny());
        }
    }
}
