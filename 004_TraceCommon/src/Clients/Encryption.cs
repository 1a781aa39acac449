/*
 * Provides AES-256 CBC encryption with PKCS7 padding for strings, byte arrays and files, plus
 * binary serialization of objects to and from byte arrays. Every cipher method takes its key and
 * IV from the EncryptionKey singleton, so any encrypt method's output can be read by the matching
 * decrypt method. The same input always yields the same ciphertext. Strings travel as UTF-16 bytes
 * wrapped in Base64. File methods stream in 4096-byte chunks instead of loading whole files.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Trace.Common.Clients
{
    public static class ClientEncryption
    {
        /// <summary>
        /// Null or empty input returns an empty string without touching the cipher, and
        /// DecryptString maps it back to empty.
        /// </summary>
        public static string EncryptString(string clearText)
        {
            if(string.IsNullOrEmpty(clearText))
                return string.Empty;

            // Encoding.Unicode gives UTF-16 little-endian bytes. For example, "ab" becomes 4
            // bytes, PKCS7 pads them to one 16-byte block, and Base64 of 16 bytes is 24
            // characters.
            var rslt = EncryptBytes(Encoding.Unicode.GetBytes(clearText));
            return Convert.ToBase64String(rslt);
        }

        /// <summary>
        /// Encrypts the whole array in memory. The ciphertext length is the input length rounded up
        /// to the next multiple of 16, plus a full block when it is already a multiple: 16 bytes
        /// give 32 and an empty array gives 16.
        /// </summary>
        public static byte[] EncryptBytes(byte[] clearData)
        {
            using (var algorithm = new AesCryptoServiceProvider())
            {
                algorithm.Mode = CipherMode.CBC;
                algorithm.Padding = PaddingMode.PKCS7;

                algorithm.Key = EncryptionKey.Instance.Key;
                algorithm.IV = EncryptionKey.Instance.IV;

                using (var ms = new MemoryStream())
                {
                    var cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
                    cs.Write(clearData, 0, clearData.Length);
                    // FlushFinalBlock writes the padded last block, so ToArray must come after it
                    // or that block is missing.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Creates or truncates fileOut and streams fileIn through the encryptor, so large files
        /// are never held whole in memory.
        /// </summary>
        public static void EncryptFile(string fileIn, string fileOut)
        {
            using (var f1 = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
            {
                using (var f2 = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    using (var algorithm = new AesCryptoServiceProvider())
                    {
                        algorithm.Mode = CipherMode.CBC;
                        algorithm.Padding = PaddingMode.PKCS7;

                        algorithm.Key = EncryptionKey.Instance.Key;
                        algorithm.IV = EncryptionKey.Instance.IV;

                        var cs = new CryptoStream(f2, algorithm.CreateEncryptor(), CryptoStreamMode.Write);

                        var buffer = new byte[4096];
                        int nbytes;
                        do
                        {
                            // At end of stream Read returns 0; the loop writes that empty chunk
                            // once before stopping, which adds nothing.
                            nbytes = f1.Read(buffer, 0, 4096);
                            cs.Write(buffer, 0, nbytes);
                        } while (nbytes != 0);

                        // Pads and writes the final block before f2 closes; without it the
                        // encrypted file lacks its last block.
                        cs.FlushFinalBlock();
                        f2.Close();
                    }
                }

                f1.Close();
            }
        }

        /// <summary>
        /// Same chunked encryption as the file overload, with a MemoryStream over toEncrypt as the
        /// source.
        /// </summary>
        public static void EncryptFile(byte[] toEncrypt, string fileOut)
        {
            using (var f1 = new MemoryStream(toEncrypt))
            {
                using (var f2 = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    using (var algorithm = new AesCryptoServiceProvider())
                    {
                        algorithm.Mode = CipherMode.CBC;
                        algorithm.Padding = PaddingMode.PKCS7;

                        algorithm.Key = EncryptionKey.Instance.Key;
                        algorithm.IV = EncryptionKey.Instance.IV;

                        var cs = new CryptoStream(f2, algorithm.CreateEncryptor(), CryptoStreamMode.Write);

                        var buffer = new byte[4096];
                        int nbytes;
                        do
                        {
                            nbytes = f1.Read(buffer, 0, 4096);
                            cs.Write(buffer, 0, nbytes);
                        } while (nbytes != 0);

                        cs.FlushFinalBlock();
                        f2.Close();
                    }
                }

                f1.Close();
            }
        }

        /// <summary>
        /// Inverse of EncryptString: null or empty gives empty, and text that is not Base64 throws
        /// FormatException. A wrong key or damaged data generally raises CryptographicException
        /// when the padding is checked.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;

            var rslt = Decrypt(Convert.FromBase64String(cipherText));
            return Encoding.Unicode.GetString(rslt);
        }

        /// <summary>
        /// Decrypts the whole array in memory; removing the PKCS7 padding makes the output 1 to 16
        /// bytes shorter than the input.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherData)
        {
            using (var algorithm = new AesCryptoServiceProvider())
            {
                algorithm.Mode = CipherMode.CBC;
                algorithm.Padding = PaddingMode.PKCS7;

                algorithm.Key = EncryptionKey.Instance.Key;
                algorithm.IV = EncryptionKey.Instance.IV;

                using (var ms = new MemoryStream())
                {
                    var cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Write);
                    cs.Write(cipherData, 0, cipherData.Length);
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Decodes Base64 and then decrypts. Unlike DecryptString it returns raw bytes and has no
        /// null or empty check.
        /// </summary>
        public static byte[] Decrypt(string base64Data)
        {
            var b = Convert.FromBase64String(base64Data);
            return Decrypt(b);
        }

        /// <summary>
        /// Streaming counterpart of EncryptFile(string, string). fileOut is created before
        /// decryption starts, so a failure part way leaves a partial file.
        /// </summary>
        public static void DecryptFile(string fileIn, string fileOut)
        {
            using (var f1 = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
            {
                using (var f2 = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    using (var algorithm = new AesCryptoServiceProvider())
                    {
                        algorithm.Mode = CipherMode.CBC;
                        algorithm.Padding = PaddingMode.PKCS7;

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

                        cs.FlushFinalBlock();
                        f2.Close();
                    }
                }

                f1.Close();
            }
        }

        /// <summary>
        /// Decrypts a file into memory and returns the plaintext bytes for callers that need the
        /// content rather than a file.
        /// </summary>
        public static byte[] DecryptFile(string fileIn)
        {
            byte[] data;
            using (var f1 = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
            {
                using (var stream = new MemoryStream())
                {
                    using (var algorithm = new AesCryptoServiceProvider())
                    {
                        algorithm.Mode = CipherMode.CBC;
                        algorithm.Padding = PaddingMode.PKCS7;

                        algorithm.Key = EncryptionKey.Instance.Key;
                        algorithm.IV = EncryptionKey.Instance.IV;

                        var cs = new CryptoStream(stream, algorithm.CreateDecryptor(), CryptoStreamMode.Write);

                        var buffer = new byte[4096];
                        int nbytes;
                        do
                        {
                            nbytes = f1.Read(buffer, 0, 4096);
                            cs.Write(buffer, 0, nbytes);
                        } while (nbytes != 0);

                        cs.FlushFinalBlock();
                    }

                    // Read after the algorithm block has ended, when FlushFinalBlock has already
                    // written the final unpadded bytes into the stream.
                    data = stream.ToArray();
                    stream.Close();
                }

                f1.Close();
            }

            return data;
        }

        /// <summary>
        /// Rebuilds an object graph written by SerializeObject. Null input returns null, and bytes
        /// that are not BinaryFormatter output make Deserialize throw SerializationException.
        /// </summary>
        public static object DeserializeObject(byte[] byteArray)
        {
            if (byteArray == null)
                return null;

            object obj;
            using (var stream = new MemoryStream(byteArray))
            {
                // create the serializer
                var formatter = new BinaryFormatter();
                // The Simple style matches types by assembly name without version, so data written
                // by another version of the same assembly can still load.
                formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;

                // deserialize the object
                stream.Seek(0, SeekOrigin.Begin);
                obj = formatter.Deserialize(stream);
                stream.Close();
            }

            return obj;
        }

        /// <summary>
        /// Uses the same Simple assembly style as DeserializeObject so both stay compatible. Every
        /// type in the graph must be marked Serializable or Serialize throws
        /// SerializationException.
        /// </summary>
        public static byte[] SerializeObject(object o)
        {
            byte[] objBytes;
            using (var stream = new MemoryStream())
            {
                // create the serializer
                var formatter = new BinaryFormatter {AssemblyFormat = FormatterAssemblyStyle.Simple};
                formatter.Serialize(stream, o);
                objBytes = stream.ToArray();

                stream.Close();
            }

            return objBytes;
        }
    }

    /// <summary>
    /// The static field creates one instance when the type is first used, and every caller shares
    /// its key and IV arrays.
    /// </summary>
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

            // Both GetBytes calls read one derived stream: the 32-byte AES-256 key is bytes 0-31
            // and the 16-byte IV bytes 32-47.
            var key = new Rfc2898DeriveBytes(KEY_VALUE, salt);
            keyBytes = key.GetBytes(32);
            ivBytes = key.GetBytes(16);
        }
    }
}
