/*
 * Fetches a shared key from a server, caches it in a static field, and encrypts or decrypts
 * strings with AES-128 in CBC mode. The password overloads turn the password into key bytes with
 * PassToAESHash and delegate to the byte-array overloads, so both directions derive the same key
 * from the same password. Ciphertext travels as Base64, optionally URL-encoded, and Decrypt must
 * be given the same encoding flag that Encrypt used.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Trace.Clients.Helpers
{
    public static class EpicDecryptionHelper
    {
        /// <summary>
        /// The decryption key used by the Epic system
        /// </summary>
        public static string EpicDecryptionKey = string.Empty;

        public static string GetSecretKeyFromServer(string baseAddress)
        {
            if (string.IsNullOrWhiteSpace(baseAddress))
            {
                return null;
            }

            try
            {
                // Only the scheme and host of baseAddress are kept, so any port, path or query is
                // dropped before the fixed API path is appended. An unparsable address throws and
                // falls into the catch.
                var linkUri = new Uri(baseAddress);
                using (var hc = new System.Net.Http.HttpClient())
                {
                    var cleanedUrl = linkUri.Scheme + "://" + linkUri.Host + @"/clientservices/api/AutoIndex/GetEpicDecryptionKey";
                    // Blocks on the async call. Any network failure lands in the catch and yields
                    // null.
                    using (var response = hc.GetAsync(cleanedUrl).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var key = response.Content.ReadAsStringAsync().Result;
                            // One leading and one trailing quote are removed, since the key may
                            // arrive as a JSON string literal; for example, a quoted body "abc"
                            // becomes abc.
                            if (key.StartsWith("\""))
                                key = key.Substring(1);
                            if (key.EndsWith("\""))
                                key = key.Substring(0, key.Length - 1);

                            return key;
                        }
                        return null;
                    }
                }
            }
            catch
            {
                // do nothing
                return null;
            }

        }

        /// <summary>
        /// Returns true only when this call stored a new key. False means either the key was
        /// already present or it could not be fetched, and the result does not tell these apart.
        /// </summary>
        public static bool EnsureEpicDecryptionKeyIsLoaded(string baseTraceUrl)
        {
            if (!string.IsNullOrWhiteSpace(EpicDecryptionKey))
            {
                return false;
            }
            try
            {
                var key = GetSecretKeyFromServer(baseTraceUrl);
                if (key != null)
                {
                    EpicDecryptionKey = key;
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public static string Decrypt(string inputString, string password, bool removeUrlEncoding = true)
        {
            return Decrypt(inputString, PassToAESHash(password), removeUrlEncoding);
        }

        public static string Decrypt(string inputString, byte[] hash, bool removeUrlEncoding = true)
        {
            // URL decoding must come before Base64 decoding, because URL encoding escapes the +, /
            // and = characters.
            if (removeUrlEncoding)
                inputString = WebUtility.UrlDecode(inputString);

            var encStringBytes = Convert.FromBase64String(inputString);

            // The IV is sixteen zero bytes, matching Encrypt, so the same key and text always give
            // the same ciphertext. The key must be 16 bytes.
            using (var aesCSP = new RijndaelManaged
            {
                IV = new byte[16],
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                Key = hash
            })
            using (var ms = new MemoryStream(encStringBytes))
            using (var cs = new CryptoStream(ms, aesCSP.CreateDecryptor(), CryptoStreamMode.Read))
            using (var sr = new StreamReader(cs))
                return sr.ReadToEnd();
        }

        public static byte[] PassToAESHash(string pass, int keySize = 128)
        {
            var h = SHA1.Create();
            var hashedPass = h.ComputeHash(Encoding.UTF8.GetBytes(pass));

            // The password's 20-byte SHA-1 digest is XORed into the first 20 bytes of two 64-byte
            // blocks, each filled with one of the constants. Both blocks are hashed and the two
            // digests are joined, and keySize / 8 bytes are taken: 128 gives the first 16 bytes of
            // the first digest, and 256 adds 12 bytes from the second.
            Func<byte, int, byte> xorFunction = (val, ix) => ix < hashedPass.Length ? (byte) (val ^ hashedPass[ix]) : val;
            return h.ComputeHash(Enumerable.Repeat((byte) 0x36, 64).Select(xorFunction).ToArray())
                .Concat(h.ComputeHash(Enumerable.Repeat((byte) 0x5C, 64).Select(xorFunction).ToArray()))
                .Take(keySize / 8).ToArray();
        }

        /// <summary>
        /// Encrypts a string via AES.
        /// </summary>
        /// <param name="inputString">String to encrypt.</param>
        /// <param name="password">Hashed with SHA1 and converted into an AES 128-bit key.</param>
        /// <param name="addUrlEncoding">This calls System.Net.WebUtility.UrlEncode() on the base64 encoded string.</param>
        /// <returns></returns>
        public static string Encrypt(string inputString, string password, bool addUrlEncoding = true)
        {
            return Encrypt(inputString, PassToAESHash(password), addUrlEncoding);
        }

        public static string Encrypt(string inputString, byte[] hash, bool addUrlEncoding = true)
        {
            byte[] encStringBytes;
            using (var aesCSP = new RijndaelManaged
            {
                IV = new byte[16],
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                Key = hash
            })
            using (var ms = new MemoryStream())
            {
                // The writer and the crypto stream are disposed before ms.ToArray, so the final
                // padded block is flushed; reading earlier would miss it.
                using (var cs = new CryptoStream(ms, aesCSP.CreateEncryptor(hash, new byte[16]), CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                        sw.Write(inputString);

                encStringBytes = ms.ToArray();
            }

            var outString = Convert.ToBase64String(encStringBytes);
            if (addUrlEncoding)
                outString = WebUtility.UrlEncode(outString);

            return outString;

        }
    }
}
