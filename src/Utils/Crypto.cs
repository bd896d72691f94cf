/*
 * Encrypts and decrypts byte arrays with the platform's default symmetric algorithm. Both
 * directions stream the input through a CryptoStream into a memory buffer.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class Crypto
    {
        public static byte[] Encrypt(byte[] clearTextBytes, string key16, string key32)
        {
            SymmetricAlgorithm symmetricAlgorithm = System.Security.Cryptography.SymmetricAlgorithm.Create();

            MemoryStream memoryStream = new MemoryStream();

            byte[] key16Bytes = Encoding.ASCII.GetBytes(key16);
            byte[] key32Bytes = Encoding.ASCII.GetBytes(key32);

            // The ASCII bytes of key32 become the key and those of key16 the initialization
            // vector, so Decrypt must receive the same pair of strings.
            CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(key32Bytes, key16Bytes), CryptoStreamMode.Write);
            cryptoStream.Write(clearTextBytes, 0, clearTextBytes.Length);
            // Closing flushes the final padded block; reading the memory stream before Close would
            // leave that block out.
            cryptoStream.Close();

            return memoryStream.ToArray();
        }

        public static byte[] Decrypt(byte[] encryptedTextBytes, string key16, string key32)
        {
            MemoryStream memoryStream = new MemoryStream();
            SymmetricAlgorithm symmetricAlgorithm = System.Security.Cryptography.SymmetricAlgorithm.Create();

            byte[] key16Bytes = Encoding.ASCII.GetBytes(key16);
            byte[] key32Bytes = Encoding.ASCII.GetBytes(key32);

            // Decryption also runs in write mode: ciphertext is pushed through the decryptor,
            // plaintext collects in the memory stream, and padding is removed on Close.
            CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor(key32Bytes, key16Bytes), CryptoStreamMode.Write);
            cryptoStream.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
            cryptoStream.Close();

            return memoryStream.ToArray();
        }
    }
}
