namespace LandaRen.Core.Encryption
{
    using System.Security.Cryptography;

    /// <summary>
    /// This sample shows how to encrypt data using different algorithms. 
    /// We use AES for data encryption; RSA for key encryption and SHA256 for hashing
    /// </summary>
    public class HybridEncryption
    {
        /// <summary>
        /// Holds no key state, so the same instance serves both encryption and decryption.
        /// </summary>
        private readonly AesEncryption aes = new AesEncryption();

        /// <summary>
        /// encrypts the data using AES key, RSA key. SHA is also used for creating the hash.
        /// </summary>
        /// <param name="original">original data to encrypt</param>
        /// <param name="rsaParams">RSA settings to be used (encrypting data)</param>
        /// <param name="digitalSignature">digital key for signing</param>
        /// <returns>encrypted data (EncryptedPacket)</returns>
        public EncryptedPacket EncryptData(byte[] original, RsaWithRsaParameterKey rsaParams, DigitalSignature digitalSignature)
        {
            // AES is symmetric, hence same key to use for encryption/decryption, also, this key is used for decrypting the clear text
            var sessionKey = aes.GenerateRandomNumber(32);

            // create a new encrypted packet
            var dataInPacket = new EncryptedPacket {Iv = aes.GenerateRandomNumber(16)};

            // encrypted the data using AES key and IV
            dataInPacket.EncryptedData = aes.Encrypt(original, sessionKey, dataInPacket.Iv);

            // encrypted the key using RSA public Key
            dataInPacket.EncryptedSessionKey = rsaParams.EncryptData(sessionKey);

            // hash the encrypted data using SHA using Session Key
            using (var hmac = new HMACSHA256(sessionKey))
            {
                // The HMAC covers the ciphertext, not the plain text, so tampering is caught
                // before any AES decryption. Its key is the session key, so only a holder of the
                // RSA private key can recompute it.
                dataInPacket.Hmac = hmac.ComputeHash(dataInPacket.EncryptedData);
            }

            // Signing the 32-byte HMAC binds the packet to the signer's private key.
            dataInPacket.Signature = digitalSignature.SignData(dataInPacket.Hmac);

            return dataInPacket;
        }

        /// <summary>
        /// Decrypts data using RSA, SHA and AES
        /// </summary>
        /// <param name="encryptedPacket">encrypted data object -EncryptedPacket</param>
        /// <param name="rsaParams">RSA parameters</param>
        /// <param name="digitalSignature">signature</param>
        /// <returns>clear message</returns>
        public byte[] DecryptData(EncryptedPacket encryptedPacket, RsaWithRsaParameterKey rsaParams, DigitalSignature digitalSignature)
        {
            // decrypt the Aes key with the RSA private key                  
            var sessionKey = rsaParams.DecryptData(encryptedPacket.EncryptedSessionKey);

            // create a hmac to compare
            using (var hmac = new HMACSHA256(sessionKey))
            {
                // Steps run in this order: unwrap the key, check the HMAC, check the signature,
                // and only then decrypt. Any failed check throws CryptographicException and no
                // plain text is returned.
                var result = hmac.ComputeHash(encryptedPacket.EncryptedData);

                if (!Compare(encryptedPacket.Hmac, result))
                {
                    throw new CryptographicException("HMAC for decryption does not match encrypted packet.");
                }

                // The stored HMAC has just been shown equal to the recomputed one, so the
                // signature is checked against trusted-equal bytes.
                if (!digitalSignature.VerifySignature(encryptedPacket.Hmac, encryptedPacket.Signature))
                {
                    throw new CryptographicException("Digital signature cannot be verified.");
                }
            }

            return aes.Decrypt(encryptedPacket.EncryptedData, sessionKey, encryptedPacket.Iv);
        }

        /// <summary>
        /// compares to byte arrays and returns if they are the same or not
        /// </summary>
        /// <param name="array1">first array</param>
        /// <param name="array2">second array</param>
        /// <returns>if same true, otherwise false</returns>
        private bool Compare(byte[] array1, byte[] array2)
        {
            // Differing lengths already make the result false. The loop still runs over the
            // shorter length and never stops early on a mismatch.
            var result = array1.Length == array2.Length;

            for (var i = 0; i < array1.Length && i < array2.Length; ++i)
            {
                result &= array1[i] == array2[i];
            }

            return result;
        }
    }
}
