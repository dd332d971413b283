using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace License.Tools
{
    /// <summary>
    /// The RC6 block cipher of the license file, handed to BouncyCastle's RC6Engine. Only
    /// decryption is offered: no license key is made here.
    /// </summary>
    public class Rc6
    {
        private const int BLOCK_SIZE = 16;

        public enum dir_flag
        {
            both
        }

        private RC6Engine engine_ = new RC6Engine();

        public void setKey(byte[] aKey, int aBits, dir_flag aDirection)
        {
            byte[] key = new byte[aBits / 8];
            Array.Copy(aKey, key, key.Length);
            engine_.Init(false, new KeyParameter(key));
        }

        /// <summary>
        /// Decrypts aSrc into aDst one 16-byte block after another.
        /// </summary>
        public void decrypt(byte[] aSrc, byte[] aDst)
        {
            for (int i = 0; i + BLOCK_SIZE <= aSrc.Length; i += BLOCK_SIZE)
            {
                engine_.ProcessBlock(aSrc, i, aDst, i);
            }
        }
    }
}
