/*
 * Decrypts a whole file with AES-256 in CBC mode and PKCS7 padding. It streams the source file
 * through a decrypting CryptoStream into a newly created destination file. The key and IV come
 * from a nested singleton that derives them once, so every call uses the same pair.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Trace.Common.Clients
{
    public class Encryption
    {
        /// <summary>
        /// Creates or truncates destinationPath before reading, then copies 4096-byte chunks
        /// through the decryptor. A 10,000-byte source is read as 4096, 4096, 1808 and a final 0.
        /// </summary>
        public static void DecryptFile(string filePath, string destinationPath)
        {
            using (var f1 = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (var f2 = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
                {
                    using (var algorithm = new AesCryptoServiceProvider())
                    {
                        algorithm.Mode = CipherMode.CBC;
                        algorithm.Padding = PaddingMode.PKCS7;

                        // EncryptionKey here resolves to the nested class below. It derives its
                        // key and IV from the same password and salt text as ClientEncryption's,
                        // so this method reads files written by ClientEncryption.EncryptFile.
                        algorithm.Key = EncryptionKey.Instance.Key;
                        algorithm.IV = EncryptionKey.Instance.IV;

                        var cs = new CryptoStream(f2, algorithm.CreateDecryptor(), CryptoStreamMode.Write);

                        var buffer = new byte[4096];
                        int nbytes;
                        do
                        {
                            nbytes = f1.Read(buffer, 0, 4096);
                            cs.Write(buffer, 0, nbytes);
                        } while (nbytes != 0);

                        // Checks and strips the PKCS7 padding and writes the last plaintext bytes;
                        // the destination would lose its tail without this call.
                        cs.FlushFinalBlock();
                        f2.Close();
                    }
                }

                f1.Close();
            }
        }

        internal class EncryptionKey
        {
            private const string KEY_VALUE = "ENCRYPTION_KEY_PLACEHOLDER";
            private readonly byte[] keyBytes;
            private readonly byte[] ivBytes;

            private static EncryptionKey encryptionKeyInstance = new EncryptionKey();

            public byte[] Key { get { return keyBytes; } }
            public byte[] IV { get { return ivBytes; } }

            public static EncryptionKey Instance { get { return encryptionKeyInstance; } }

            private EncryptionKey()
            {
                var salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

                var key = new Rfc2898DeriveBytes(KEY_VALUE, salt);
                // Both GetBytes calls read one derived stream, so the key is its first 32 bytes
                // and the IV the next 16.
                keyBytes = key.GetBytes(32);
                ivBytes = key.GetBytes(16);
            }
        }
    }
}
