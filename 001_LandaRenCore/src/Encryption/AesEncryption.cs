namespace LandaRen.Core.Encryption
{
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// This is a sample shows how encryption of data can be achieved using AES cipher
    /// </summary>
    public class AesEncryption
    {
        #region Binary encryption

        /// <summary>
        /// encrypts the given text using the given key and IV
        /// </summary>
        /// <param name="dataToEncrypt">text to be encrypted</param>
        /// <param name="key">key to use for encryption</param>
        /// <param name="iv">IV to use for encryption</param>
        /// <returns>encrypted text</returns>
        public byte[] Encrypt(byte[] dataToEncrypt, byte[] key, byte[] iv)
        {
            using (var aesProvider = new AesCryptoServiceProvider())
            {
                // CBC with PKCS7 must match on both sides. Decrypt sets the same pair, and
                // changing only one of them makes existing ciphertext unreadable.
                aesProvider.Mode = CipherMode.CBC;
                aesProvider.Padding = PaddingMode.PKCS7;

                // fill the keys in encryption
                aesProvider.Key = key;
                // Key must be 16, 24 or 32 bytes and IV exactly 16; other lengths throw
                // CryptographicException here. The callers in this library pass a 32-byte key.
                aesProvider.IV = iv;

                using (var outStream = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(outStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // encrypts the data and send output to outstream
                        crypto.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                        // Writes the last padded block, so output is always a whole number of
                        // 16-byte blocks, e.g. 46 bytes in gives 48 out, and 32 bytes in also
                        // gives 48.
                        crypto.FlushFinalBlock();
                        return outStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// decrypts the encrypted text using the given key and IV
        /// </summary>
        /// <param name="dataToDecrypt">encrypted text</param>
        /// <param name="key">key to use for decryption</param>
        /// <param name="iv">IV to use for decryption</param>
        /// <returns>plain text</returns>
        public byte[] Decrypt(byte[] dataToDecrypt, byte[] key, byte[] iv)
        {
            using (var aesProvider = new AesCryptoServiceProvider())
            {
                aesProvider.Mode = CipherMode.CBC;
                aesProvider.Padding = PaddingMode.PKCS7;

                // fill the keys in Decryption
                aesProvider.Key = key;
                aesProvider.IV = iv;

                using (var outStream = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(outStream, aesProvider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        // Decrypts the data and send output to outstream
                        crypto.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                        // A wrong key or IV, or altered data, usually throws
                        // CryptographicException here because the padding does not check out.
                        crypto.FlushFinalBlock();
                    }

                    // MemoryStream.ToArray still works after the CryptoStream has closed the
                    // stream.
                    return outStream.ToArray();
                }
            }
        }

        /// <summary>
        /// generates a new random number using RNG service provider
        /// </summary>
        /// <param name="length">length of the random number</param>
        /// <returns>the generated number</returns>
        public byte[] GenerateRandomNumber(int length)
        {
            // A length of zero gives an empty array; a negative length throws OverflowException.
            var randomNumber = new byte[length];
#pragma warning disable S2133 // Use cryptographic random number generator.  This is a false posetive... it is used
            using (var rng = new RNGCryptoServiceProvider())
#pragma warning restore S2133 // Use cryptographic random number generator.
            {
                rng.GetBytes(randomNumber);
            }

            return randomNumber;
        }
        #endregion
    }
}
