namespace LandaRen.Core.Encryption
{
    using System.Security.Cryptography;

    /// <summary>
    /// this sample shows how data can be provided with digital signature. Here RSA algorithm is used.
    /// </summary>
    public class DigitalSignature
    {
        /// <summary>
        /// Gets or sets Public key of the current object
        /// </summary>
        public RSAParameters PublicKey { get; set; }

        /// <summary>
        /// Gets or sets private key of the current object
        /// </summary>
        public RSAParameters PrivateKey { get; set; }

        /// <summary>
        /// AssignNewKey() function which creates a new RSA key pair
        /// </summary>
        public void AssignNewKey()
        {
            // Create a Public/PrivateKey using a 2048 bit keysize.
            using (var rsaParams = new RSACryptoServiceProvider(2048)) 
            {
                // we don't want the key to be persisted, so 
                rsaParams.PersistKeyInCsp = false; 
                // Create a new public and private key..
                PublicKey = rsaParams.ExportParameters(false); 
                // The private export also carries modulus and exponent, so PrivateKey alone can
                // sign. PublicKey holds only modulus and exponent and can only verify.
                PrivateKey = rsaParams.ExportParameters(true); 
            }
        }

        /// <summary>
        /// Sign data using the digital signature
        /// </summary>
        /// <param name="hashOfDataToSign">data to sign</param>
        /// <returns>signed data</returns>
        public byte[] SignData(byte[] hashOfDataToSign) 
        {
            // Note that all algorithms that are used are FIPS compliant.
            // Create a Public/PrivateKey using a 2048 bit keysize.
            using (var rsaParams = new RSACryptoServiceProvider(2048)) 
            {
                // we don't want the key to be persisted, so 
                rsaParams.PersistKeyInCsp = false; 

                // import the exsiting private key
                rsaParams.ImportParameters(PrivateKey); 

                // The imported key replaces the key sized in the constructor, so the signature
                // length follows the imported modulus: 256 bytes for a 2048-bit key.
                var rsaFormatter = new RSAPKCS1SignatureFormatter(rsaParams);
                // The input is treated as an already computed SHA-256 value and is not hashed
                // again, so it must be 32 bytes; HybridEncryption passes an HMAC-SHA256 result,
                // which fits.
                rsaFormatter.SetHashAlgorithm("SHA256");

                // Return the encoded hash value as a signature.
                // This signature is what will be checked at another endpoint.
                return rsaFormatter.CreateSignature(hashOfDataToSign); 
            }
        }

        /// <summary>
        /// overload of SignData which allows key to be passed to the function
        /// </summary>
        /// <param name="hashOfDataToSign">data to sign</param>
        /// <param name="keyToUse">Keys to be used</param>
        /// <returns>signed data</returns>
        public byte[] SignData(byte[] hashOfDataToSign, RSAParameters keyToUse) 
        {
            // Note that all algorithms that are used are FIPS compliant.
            // Create a Public/PrivateKey using a 2048 bit keysize.
            using (var rsaParams = new RSACryptoServiceProvider(2048)) 
            {
                // we don't want the key to be persisted, so 
                rsaParams.PersistKeyInCsp = false; 

                // import the given private key
                rsaParams.ImportParameters(keyToUse); 

                // Same as the other overload, but keyToUse must carry the private components or
                // signing throws.
                var rsaFormatter = new RSAPKCS1SignatureFormatter(rsaParams);
                rsaFormatter.SetHashAlgorithm("SHA256");

                // Return the encoded hash value as a signature.
                // This signature is what will be checked at another endpoint.
                return rsaFormatter.CreateSignature(hashOfDataToSign); 
            }
        }

        /// <summary>
        /// verify the signature using the hash and verification
        /// </summary>
        /// <param name="hashOfDataToSign">hashed value (before hashing the clear version )</param>
        /// <param name="signature">digital signature</param>
        /// <returns>true if valid, otherwise false</returns>
        public bool VerifySignature(byte[] hashOfDataToSign, byte[] signature) 
        {
            // Note that all algorithms that are used are FIPS compliant.
            // Create a Public/PrivateKey using a 2048 bit keysize.
            using (var rsaParams = new RSACryptoServiceProvider(2048)) 
            {               
                // import the exsiting public key
                rsaParams.ImportParameters(PublicKey); 

                // Only the public part is needed, so a DigitalSignature holding just PublicKey can
                // verify.
                var rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsaParams);
                rsaDeformatter.SetHashAlgorithm("SHA256");
                // A mismatch returns false rather than throwing; the value passed must be the same
                // 32 bytes that were signed.
                return rsaDeformatter.VerifySignature(hashOfDataToSign, signature);
            }
        }

        /// <summary>
        /// overload of VerifySignature for making verify using another key
        /// </summary>
        /// <param name="hashOfDataToSign">hashed value (before hashing the clear version )</param>
        /// <param name="signature">digital signature</param>
        /// <param name="keyToUse">keys to be used</param>
        /// <returns>true if valid, otherwise false</returns>
        public bool VerifySignature(byte[] hashOfDataToSign, byte[] signature, RSAParameters keyToUse) 
        {
            // Note that all algorithms that are used are FIPS compliant.
            // Create a Public/PrivateKey using a 2048 bit keysize.
            using (var rsaParams = new RSACryptoServiceProvider(2048)) 
            {               
                // import the given public key
                rsaParams.ImportParameters(keyToUse); 

                var rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsaParams);
                rsaDeformatter.SetHashAlgorithm("SHA256");
                // Returns false on mismatch; the caller decides whether to throw.
                return rsaDeformatter.VerifySignature(hashOfDataToSign, signature);
            }
        }
    }
}
