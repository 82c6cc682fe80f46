using System;
using MysteryCipher.Ciphers;
using Xunit;

namespace FileEncrypter.Tests
{
    /// <summary>
    /// The library's 16-bit block cipher, called as other code calls it
    /// </summary>
    public class MysteryCipher1Tests
    {
        /// <summary>
        /// Rounds plus whitening for four keys, whitening alone for one, no block above 16 bits, and an even-length array back whole
        /// </summary>
        [Fact]
        public void EncryptsAndDecryptsBlocks()
        {
            var cipher = new MysteryCipher1();
            var roundkeys = new[] { 100, 200, 300, 400 };

            Assert.Equal(0x5AB5, cipher.Encrypt(0x1234, roundkeys));
            Assert.Equal(0x1234, cipher.Decrypt(0x5AB5, roundkeys));
            Assert.Equal(0xABC8, cipher.Encrypt(0xABCD, new[] { 5 }));
            Assert.Throws<Exception>(() => cipher.Encrypt(0x10000, roundkeys));
            Assert.Equal(new byte[] { 1, 2 }, cipher.Decrypt(cipher.Encrypt(new byte[] { 1, 2 }, roundkeys), roundkeys));
        }
    }
}
