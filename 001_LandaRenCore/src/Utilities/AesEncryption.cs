/*
 * Encrypts and decrypts strings with AES-256 in CBC mode using a built-in key and IV. Encrypt256
 * turns UTF-8 text into Base64 ciphertext, and Decrypt256 reverses that. Both methods set up
 * identical Rijndael settings from the same constants, so text round-trips only when both sides
 * use exactly these settings.
 */
using System.Security.Cryptography;

namespace LandaRen.Core.Utilities
{
    public static class AesEncryption
    {
        /// <summary>
        /// The key and IV are used as their UTF-8 bytes, so they must encode to exactly 32 and 16
        /// bytes to match KeySize 256 and BlockSize 128.
        /// </summary>
        private const string AES256_KEY = "REPLACE_WITH_32_CHAR_AES256_KEY!";
        private const string AES256_IV = "REPLACE_16CH_IV!";

        public static string Encrypt256(string plainText)
        {
            using (RijndaelManaged myRijndael = new RijndaelManaged())
            {
                myRijndael.KeySize = 256;
                myRijndael.BlockSize = 128;
                myRijndael.Mode = CipherMode.CBC;
                myRijndael.Padding = PaddingMode.PKCS7;

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(AES256_IV); 
                byte[] bytesKey = System.Text.Encoding.UTF8.GetBytes(AES256_KEY);
                myRijndael.IV = bytes;
                myRijndael.Key = bytesKey;

                byte[] encrypted;
                ICryptoTransform encryptor = myRijndael.CreateEncryptor();

                {
                    byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(plainText);

                    // TransformFinalBlock encrypts the whole input in one call and adds PKCS7
                    // padding, so the output is the input length rounded up to the next multiple
                    // of 16. For example, 10 bytes become 16, and 16 bytes become 32.
                    encrypted = encryptor.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                }
                return System.Convert.ToBase64String(encrypted);
            }
    }

        public static string Decrypt256(string encryptedText)
        {
            using (RijndaelManaged myRijndael = new RijndaelManaged())
            {
                myRijndael.KeySize = 256;
                myRijndael.BlockSize = 128;
                myRijndael.Mode = CipherMode.CBC;
                myRijndael.Padding = PaddingMode.PKCS7;

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(AES256_IV);
                byte[] bytesKey = System.Text.Encoding.UTF8.GetBytes(AES256_KEY);
                myRijndael.IV = bytes;
                myRijndael.Key = bytesKey;

                byte[] decrypted;
                ICryptoTransform decryptor = myRijndael.CreateDecryptor();

                {
                    // The input must be Base64 of ciphertext made with this same key and IV. Bad
                    // Base64 throws FormatException, and mismatched data can fail while removing
                    // padding.
                    byte[] toEncryptArray = System.Convert.FromBase64String(encryptedText);

                    decrypted = decryptor.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                }
                return System.Text.Encoding.UTF8.GetString(decrypted);
            }
        }

    }
}
