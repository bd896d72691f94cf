/*
 * Checks that Crypto.Encrypt changes a UTF-8 message and that Crypto.Decrypt with the same two
 * keys gives back exactly the original bytes, while a different second key does not.
 */
using System.Security.Cryptography;
using System.Text;
using Utils;
using Xunit;

namespace Tests
{
    public class CryptoTests
    {
        const string Key16 = "0123456789abcdef";
        const string Key32 = "0123456789abcdef0123456789abcdef";

        [Fact]
        public void DecryptGivesBackTheBytesWithTheSameKeysOnly()
        {
            byte[] clear = Encoding.UTF8.GetBytes("The quick brown fox jumps over the lazy dog");
            byte[] encrypted = Crypto.Encrypt(clear, Key16, Key32);
            Assert.NotEqual(clear, encrypted);
            Assert.Equal(clear, Crypto.Decrypt(encrypted, Key16, Key32));

            // The wrong key may either throw CryptographicException, which leaves wrong null, or
            // return other bytes; the assertion below passes in both cases.
            byte[] wrong = null;
            try
            {
                wrong = Crypto.Decrypt(encrypted, Key16, "fedcba9876543210fedcba9876543210");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual(clear, wrong);
        }
    }
}
