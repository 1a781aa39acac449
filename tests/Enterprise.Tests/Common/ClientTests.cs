/*
 * Round-trips ClientEncryption on a string and on files in a throwaway temp folder. It also checks
 * that Encryption.DecryptFile can read a file that ClientEncryption wrote.
 */
using System;
using System.IO;
using System.Text;
using Trace.Common.Clients;
using Xunit;

namespace Enterprise.Tests.Common
{
    public class ClientTests
    {
        [Fact]
        public void ClientEncryptionRoundTrips()
        {
            var cipher = ClientEncryption.EncryptString("{\"UserID\":\"jdoe\",\"PassPhrase\":\"s3cret\"}");

            // The plain user id must not show in the cipher text.
            Assert.DoesNotContain("jdoe", cipher);
            Assert.Equal("{\"UserID\":\"jdoe\",\"PassPhrase\":\"s3cret\"}", ClientEncryption.DecryptString(cipher));
        }

        [Fact]
        public void FilesEncryptAndDecryptOverLongerFilesOfTheSameName()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"))).FullName;
            string In(string name) => Path.Combine(folder, name);
            var clear = Encoding.ASCII.GetBytes("{\"UserID\":\"jdoe\"}");
            File.WriteAllBytes(In("clear.json"), clear);
            // Each target starts as 4096 zero bytes, far longer than the 17-byte payload. Exact
            // matches afterwards show that each write replaces the whole file.
            foreach (var name in new[] { "a.enc", "b.enc", "a.json", "b.json" })
                File.WriteAllBytes(In(name), new byte[4096]);

            ClientEncryption.EncryptFile(In("clear.json"), In("a.enc"));
            // This overload encrypts bytes already in memory instead of reading a source path.
            ClientEncryption.EncryptFile(clear, In("b.enc"));
            Assert.Equal(clear, ClientEncryption.DecryptFile(In("a.enc")));
            Assert.Equal(clear, ClientEncryption.DecryptFile(In("b.enc")));
            ClientEncryption.DecryptFile(In("a.enc"), In("a.json"));
            // A second class decrypts what ClientEncryption wrote, so both must share the same
            // format and key.
            Encryption.DecryptFile(In("b.enc"), In("b.json"));
            Assert.Equal(clear, File.ReadAllBytes(In("a.json")));
            Assert.Equal(clear, File.ReadAllBytes(In("b.json")));
            // The folder is deleted only when every assertion above passes.
            Directory.Delete(folder, true);
        }
    }
}
