namespace LandaRen.Core.Encryption
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// This class shows sample code for encryption
    /// </summary>
    public class SampleCode
    {
        /// <summary>
        /// 46 ASCII characters, so 46 UTF-8 bytes: AES output is 48 bytes, and RSA-OAEP accepts it
        /// since it is under 214.
        /// </summary>
        private const string original = "This is my encryption test. Encrypting it now.";

        /// <summary>
        /// A sample method shows how encryption with AES can be achieved
        /// </summary>
        public void SampleUsingAesEncryption()
        {
            // Key and IV are drawn fresh and kept only in locals, so this ciphertext can be
            // decrypted only within this call.
            var aeseObj = new AesEncryption();

            // generates 32 byte length random number for the sessionKey.
            var sessionKey = aeseObj.GenerateRandomNumber(32);

            // generates 16 byte lentgh random number for IV.
            var iv = aeseObj.GenerateRandomNumber(16);

            // encrypts the string using the key and IV.
            var encryptedText = aeseObj.Encrypt(Encoding.UTF8.GetBytes(original), sessionKey, iv);
            Console.WriteLine("Original Message: {0}", original);
            Console.WriteLine("Encrypted Text: {0}", Convert.ToBase64String(encryptedText));

            // decrypts the encrypted string using Key and IV
            var decryptedText = aeseObj.Decrypt(encryptedText, sessionKey, iv);
            Console.WriteLine("Decrypted Message: {0}", Encoding.UTF8.GetString(decryptedText));
        }

        /// <summary>
        /// A sample method shows how encryption with RSA can be achieved
        /// </summary>
        public void SampleRsaEncryption()
        {
            // assign key
            var pr = new RsaWithRsaParameterKey();
            // pr only generates the pair. rsa never uses its own properties because both calls
            // below pass keys explicitly.
            pr.AssignKey();

            // encrypts the text, uses the public key
            var rsa = new RsaWithRsaParameterKey();
            // The public half encrypts and the private half decrypts; swapping them makes
            // decryption throw.
            var encryptedText = rsa.EncryptData(Encoding.UTF8.GetBytes(original), pr.PublicKey);
            Console.WriteLine("Original Message: {0}", original);
            Console.WriteLine("Encrypted Text: {0}", Convert.ToBase64String(encryptedText));

            // decrypts the encrypted string, uses the private key
            var decryptedText = rsa.DecryptData(encryptedText, pr.PrivateKey);
            Console.WriteLine("Decrypted Message: {0}", Encoding.UTF8.GetString(decryptedText));    
        }

        /// <summary>
        /// A sample method shows how encryption with hybrid mode can be achieved
        /// </summary>
        public void SampleCodeUsingHybridEncryption() 
        {
            // hybridencryption object
            var hybrid = new HybridEncryption();

            // assign RSA key and pass it as parameter            
            var rsaKeyPair = new RsaWithRsaParameterKey();
            rsaKeyPair.AssignKey();

            // create a new digital signature and assign private/public keys in memory
            var digiSignature = new DigitalSignature();
            digiSignature.AssignNewKey();

            // this sample contains hybrid + RSA encryption in 1, so the encryption is a combination of these two
            // using public keys for encrypting
            var rsa1 = new RsaWithRsaParameterKey { PublicKey = rsaKeyPair.PublicKey };

            // using private keys for decrypting, hence keys are different
            var rsa2 = new RsaWithRsaParameterKey { PrivateKey = rsaKeyPair.PrivateKey };

            // digital signature is present
            var digital1 = new DigitalSignature { PrivateKey = digiSignature.PrivateKey };
            var digital2 = new DigitalSignature { PublicKey = digiSignature.PublicKey };

            // Each side gets only the half it needs: rsa1 and digital1 send, rsa2 and digital2
            // receive. The round trip works only because they come from the same rsaKeyPair and
            // digiSignature pairs.
            try
            {
                //// do encryption/decryption
                var encrPacket = hybrid.EncryptData(Encoding.UTF8.GetBytes(original), rsa1, digital1);

                Console.WriteLine("Original Message: {0}", original);
                Console.WriteLine("Encrypted Text: {0}", Convert.ToBase64String(encrPacket.EncryptedData));

                // result of decryption into plain text
                var decryptedText = hybrid.DecryptData(encrPacket, rsa2, digital2);
                Console.WriteLine("Decrypted Message: {0}", Encoding.UTF8.GetString(decryptedText));
                // Blocks until a line is read from the console; reached only when decryption
                // succeeded.
                Console.ReadLine();
            }
            catch(Exception ex)
            {
                // Any failure, including a failed HMAC or signature check, ends here with only its
                // message printed.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// A sample method shows how digital signature can be achieved using SHA and RSA
        /// </summary>
        public void SampleUsingDataSigning()
        {
            var digiSignature = new DigitalSignature();
            digiSignature.AssignNewKey();

            var encodedTextBytes = Encoding.UTF8.GetBytes(original);

            // we don't need the HMAC per-se, but it does act as a random number
            // generator, to create a *unique* session key for AesManaged            
            var aeseObj = new AesEncryption();
            byte[] hash;

            // Here we can also use SHA for hashing
            using (var hmacSha = new HMACSHA256(aeseObj.GenerateRandomNumber(32)))
            {
                // The HMAC key is random and discarded, so this 32-byte value cannot be recomputed
                // later. It matches the size SignData expects, and verification below reuses the
                // same bytes.
                hash = hmacSha.ComputeHash(encodedTextBytes);
            }

            // Has no keys of its own; both calls below pass keys explicitly.
            var hybridSignature = new DigitalSignature();            

            // signed data using private key
            var signedHashValue = hybridSignature.SignData(hash, digiSignature.PrivateKey); 

            // convert the signature to a base64 string, to send it to the second endpoint
            Console.WriteLine("Signed Text: {0}", Convert.ToBase64String(signedHashValue)); 
            
            // here the decoding. 
            var decrypt = hybridSignature.VerifySignature(hash, signedHashValue, digiSignature.PublicKey);
            // True only when the hash and key pair match those used to sign.
            Console.WriteLine("Is Signature Verified? {0}", decrypt);
        }

        /// <summary>
        /// A sample method shows how password hashing can be achieved
        /// </summary>
        public void SampleUsingPasswordHashing()
        {
            // hash hte password. It has random salt added
            var hashedPassword = PasswordHashing.SmartHashPassword(Encoding.UTF8.GetBytes(original));
            // Prints a different hash on each run because SmartHashPassword draws its own salt.
            Console.WriteLine("Original Password: {0}", original);
            Console.WriteLine("Hashed password: {0}", Convert.ToBase64String(hashedPassword));
        }
    }
}
