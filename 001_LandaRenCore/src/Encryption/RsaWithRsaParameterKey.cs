namespace LandaRen.Core.Encryption
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// This class gives sample of Encryption / Decryption using RSA key
    /// </summary>
    public class RsaWithRsaParameterKey
    {
        /// <summary>
        /// Gets or sets public Key
        /// </summary>
        public RSAParameters PublicKey { get; set; }

        /// <summary>
        /// Gets or sets private key
        /// </summary>
        public RSAParameters PrivateKey { get; set; }

        /// <summary>
        /// RSA encryption method. Encrypts the data using RSA Algorithm using key values.
        /// </summary>
        /// <param name="dataToEncrypt">plain text to encrypt</param>
        /// <returns>encrypted text</returns>
        public byte[] EncryptData(byte[] dataToEncrypt)
        {
            // Only PublicKey is read here. With OAEP and a 2048-bit key the input may be at most
            // 214 bytes (256 - 42); the 32-byte session key fits, and larger input throws
            // CryptographicException.
            byte[] encryptedData;

            // Create a new instance of RSACryptoServiceProvider.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // we don't want the key to be persisted, so 
                rsa.PersistKeyInCsp = false; 

                // Import the RSA Key information. Only the public key information is needed. 
                rsa.ImportParameters(PublicKey); 

                // Encrypt the passed byte array and specify OAEP padding. OAEP Padding is only available on Microsoft Windows XP or later. 
                // OAEP is more secure and recommended padding
                encryptedData = rsa.Encrypt(dataToEncrypt, true); 
            }

            // The output is always the modulus size, 256 bytes for a 2048-bit key. It differs on
            // each call for the same input because OAEP padding is random.
            return encryptedData;
        }

        /// <summary>
        /// overload of Encrypt so that keys can be passed
        /// </summary>
        /// <param name="dataToEncrypt">plain text to encrypt</param>
        /// <param name="keyToUse">keys to be used</param>
        /// <returns>encrypted text</returns>
        public byte[] EncryptData(byte[] dataToEncrypt, RSAParameters keyToUse)
        {
            // keyToUse applies to this call only; PublicKey and PrivateKey stay untouched.
            byte[] encryptedData;

            // Create a new instance of RSACryptoServiceProvider.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // we don't want the key to be persisted, so 
                rsa.PersistKeyInCsp = false; 

                // Import the RSA Key information. Only the public key information is needed. 
                rsa.ImportParameters(keyToUse); 

                // Encrypt the passed byte array and specify OAEP padding. OAEP Padding is only available on Microsoft Windows XP or later. 
                encryptedData = rsa.Encrypt(dataToEncrypt, true); 
            }

            return encryptedData;
        }

        /// <summary>
        /// Decrypts the data using RSA algorithm using key values
        /// </summary>
        /// <param name="dataToDecrypt">data to decrypt</param>
        /// <returns>decrypted data</returns>
        public byte[] DecryptData(byte[] dataToDecrypt)
        {
            // Needs PrivateKey with its private components; an instance set up with only PublicKey
            // fails here. Data encrypted without OAEP, or to another key, throws
            // CryptographicException.
            byte[] decryptedData;

            // Create a new instance of RSACryptoServiceProvider.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // we don't want the key to be persisted, so 
                rsa.PersistKeyInCsp = false; 

                // Import the RSA Key information. This needs to include the private key information. 
                rsa.ImportParameters(PrivateKey); 

                // Decrypt the passed byte array and specify OAEP padding. OAEP Padding is only available on Microsoft Windows XP or later. 
                decryptedData = rsa.Decrypt(dataToDecrypt, true); 
            }

            return decryptedData;
        }

        /// <summary>
        /// overload of the Decrypt which allow us to use keys for this method
        /// </summary>
        /// <param name="dataToDecrypt">data to decrypt</param>
        /// <param name="keyToUse">keys to be used</param>
        /// <returns>decrypted data</returns>
        public byte[] DecryptData(byte[] dataToDecrypt, RSAParameters keyToUse)
        {
            // The key passed must be the private half of the pair used to encrypt.
            byte[] decryptedData;

            // Create a new instance of RSACryptoServiceProvider.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // we don't want the key to be persisted, so 
                rsa.PersistKeyInCsp = false; 

                // Import the RSA Key information. This needs to include the private key information. 
                rsa.ImportParameters(keyToUse); 

                // Decrypt the passed byte array and specify OAEP padding. OAEP Padding is only available on Microsoft Windows XP or later. 
                decryptedData = rsa.Decrypt(dataToDecrypt, true); 
            }

            return decryptedData;
        }

        /// <summary>
        /// create a new set of In memory public and private keys
        /// </summary>
        public void AssignKey()
        {
            // Create a Public/PrivateKey using a 2048 bit keysize.
            using (var rsaParams = new RSACryptoServiceProvider(2048)) 
            {
                // we don't want the key to be persisted, so 
                rsaParams.PersistKeyInCsp = false; 
                // Create a new public and private key..
                PublicKey = rsaParams.ExportParameters(false); 
                // The private export also carries modulus and exponent, so an instance holding
                // only PrivateKey can still decrypt.
                PrivateKey = rsaParams.ExportParameters(true); 
            }
        }
    }
}
