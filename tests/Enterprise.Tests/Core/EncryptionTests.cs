/*
 * Checks the encryption library in three parts: a hybrid packet round trip with tamper and
 * wrong-signer checks, salted password hashing, and SHA-1 and SHA-256 digests rendered as hex.
 * Each party gets key objects that hold only the half of a generated key pair that its role would
 * have.
 */
using System.Security.Cryptography;
using System.Text;
using LandaRen.Core.Encryption;
using LandaRen.Core.Utilities;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class EncryptionTests
    {
        private static readonly byte[] Original = Encoding.UTF8.GetBytes("Patient chart 4711");

        /// <summary>
        /// Goes through AES with a session key and IV, RSA from a public to a private key, and the
        /// signature over the HMAC, as the packet's receiver does.
        /// </summary>
        [Fact]
        public void HybridPacketDecryptsAndRefusesTampering()
        {
            // Both key pairs are generated once, and the sender and receiver objects below copy
            // only the public or private half each role needs.
            var rsa = new RsaWithRsaParameterKey();
            rsa.AssignKey();
            var signature = new DigitalSignature();
            signature.AssignNewKey();
            var hybrid = new HybridEncryption();

            var packet = hybrid.EncryptData(Original, new RsaWithRsaParameterKey { PublicKey = rsa.PublicKey },
                new DigitalSignature { PrivateKey = signature.PrivateKey });
            // Round-tripping through XML checks that the packet survives serialization before the
            // receiver decrypts it.
            var received = EncryptedPacket.FromXml(packet.ToXml());
            var receiverRsa = new RsaWithRsaParameterKey { PrivateKey = rsa.PrivateKey };
            var receiverSignature = new DigitalSignature { PublicKey = signature.PublicKey };

            Assert.Equal(Original, hybrid.DecryptData(received, receiverRsa, receiverSignature));

            // Flipping every bit of the first encrypted byte must make decryption throw
            // CryptographicException instead of returning altered data.
            received.EncryptedData[0] ^= 0xFF;
            Assert.Throws<CryptographicException>(() => hybrid.DecryptData(received, receiverRsa, receiverSignature));

            var otherSigner = new DigitalSignature();
            otherSigner.AssignNewKey();
            // This packet is signed with a key pair the receiver does not hold, so the receiver's
            // signature check must reject it.
            var forged = hybrid.EncryptData(Original, new RsaWithRsaParameterKey { PublicKey = rsa.PublicKey }, otherSigner);
            Assert.Throws<CryptographicException>(() => hybrid.DecryptData(forged, receiverRsa, receiverSignature));
        }

        [Fact]
        public void PasswordHashMatchesOnlyTheRightPassword()
        {
            var salt = PasswordHashing.GenerateSalt();
            // The same bytes, salt and 1000 iterations must give the same hash, and a different
            // password with the same salt must not.
            var stored = PasswordHashing.HashPassword(Encoding.UTF8.GetBytes("right horse"), salt, 1000);

            Assert.Equal(stored, PasswordHashing.HashPassword(Encoding.UTF8.GetBytes("right horse"), salt, 1000));
            Assert.NotEqual(stored, PasswordHashing.HashPassword(Encoding.UTF8.GetBytes("wrong horse"), salt, 1000));
        }

        [Fact]
        public void ShaHashesAreTheDigestsOfTheAsciiText()
        {
            // The expected strings are the uppercase hex of the digests of the three ASCII bytes
            // of abc.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Sha1Encryption.GetHash("abc").BinaryToHex());
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Sha1Encryption.GetSha256Hash("abc").BinaryToHex());
        }
    }
}
