using System.Security.Cryptography;
using System.Text;
using LandaRen.Core.Encryption;
using Xunit;
using FixedKeyAes = LandaRen.Core.Utilities.AesEncryption;

namespace Enterprise.Tests.Core
{
    public class EncryptionTests
    {
        private static readonly byte[] Original = Encoding.UTF8.GetBytes("Patient chart 4711");

        [Fact]
        public void AesRoundTripsWithKeyAndIv()
        {
            var aes = new AesEncryption();
            var key = aes.GenerateRandomNumber(32);
            var iv = aes.GenerateRandomNumber(16);

            var cipher = aes.Encrypt(Original, key, iv);

            Assert.NotEqual(Original, cipher);
            Assert.Equal(Original, aes.Decrypt(cipher, key, iv));
        }

        [Fact]
        public void FixedKeyAes256RoundTrips()
        {
            var cipher = FixedKeyAes.Encrypt256("https://localhost:8443");

            Assert.NotEqual("https://localhost:8443", cipher);
            Assert.Equal("https://localhost:8443", FixedKeyAes.Decrypt256(cipher));
        }

        [Fact]
        public void RsaPublicKeyEncryptsForPrivateKey()
        {
            var pair = new RsaWithRsaParameterKey();
            pair.AssignKey();
            var sender = new RsaWithRsaParameterKey { PublicKey = pair.PublicKey };
            var receiver = new RsaWithRsaParameterKey { PrivateKey = pair.PrivateKey };

            Assert.Equal(Original, receiver.DecryptData(sender.EncryptData(Original)));
        }

        [Fact]
        public void HybridPacketDecryptsAndRefusesTampering()
        {
            var rsa = new RsaWithRsaParameterKey();
            rsa.AssignKey();
            var signature = new DigitalSignature();
            signature.AssignNewKey();
            var hybrid = new HybridEncryption();

            var packet = hybrid.EncryptData(Original, new RsaWithRsaParameterKey { PublicKey = rsa.PublicKey },
                new DigitalSignature { PrivateKey = signature.PrivateKey });
            var received = EncryptedPacket.FromXml(packet.ToXml());
            var receiverRsa = new RsaWithRsaParameterKey { PrivateKey = rsa.PrivateKey };
            var receiverSignature = new DigitalSignature { PublicKey = signature.PublicKey };

            Assert.Equal(Original, hybrid.DecryptData(received, receiverRsa, receiverSignature));

            received.EncryptedData[0] ^= 0xFF;
            Assert.Throws<CryptographicException>(() => hybrid.DecryptData(received, receiverRsa, receiverSignature));

            var otherSigner = new DigitalSignature();
            otherSigner.AssignNewKey();
            var forged = hybrid.EncryptData(Original, new RsaWithRsaParameterKey { PublicKey = rsa.PublicKey }, otherSigner);
            Assert.Throws<CryptographicException>(() => hybrid.DecryptData(forged, receiverRsa, receiverSignature));
        }

        [Fact]
        public void PasswordHashMatchesOnlyTheRightPassword()
        {
            var salt = PasswordHashing.GenerateSalt();
            var stored = PasswordHashing.HashPassword(Encoding.UTF8.GetBytes("right horse"), salt, 1000);

            Assert.Equal(stored, PasswordHashing.HashPassword(Encoding.UTF8.GetBytes("right horse"), salt, 1000));
            Assert.NotEqual(stored, PasswordHashing.HashPassword(Encoding.UTF8.GetBytes("wrong horse"), salt, 1000));
        }
    }
}
