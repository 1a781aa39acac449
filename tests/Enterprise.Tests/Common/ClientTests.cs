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

            Assert.DoesNotContain("jdoe", cipher);
            Assert.Equal("{\"UserID\":\"jdoe\",\"PassPhrase\":\"s3cret\"}", ClientEncryption.DecryptString(cipher));
        }
    }
}
