/*
 * Checks that application kinds and their transaction type codes map both ways, and how a subtype,
 * an empty code and an application with no code are handled.
 */
using LandaRen.Core;
using Trace.Common.Transactions;
using Xunit;

namespace Enterprise.Tests.Common
{
    public class TransactionTests
    {
        [Fact]
        public void TransactionTypeCodesMapBothWays()
        {
            Assert.Equal("FC", Transaction.GetTransactionType(ApplicationEnum.FaxCert));
            Assert.Equal(ApplicationEnum.FaxCert, Transaction.GetTransactionType("FC"));
            Assert.Equal(ApplicationEnum.FaxCertInbound, Transaction.GetTransactionType("FCI"));
            // The subtype picks among applications sharing the code AV; an unrecognised subtype
            // falls back to VoiceOnDemand.
            Assert.Equal(ApplicationEnum.AudioDischarge, Transaction.GetTransactionType("AV", "CL"));
            Assert.Equal(ApplicationEnum.VoiceOnDemand, Transaction.GetTransactionType("AV", "XX"));
            Assert.Equal(ApplicationEnum.AudioImport, Transaction.GetTransactionType("CCM", "IMP"));
            Assert.Equal("CCM", Transaction.GetTransactionType(ApplicationEnum.AudioImport));
            Assert.Equal(ApplicationEnum.VoiceAutoRecordDestroyed, Transaction.GetTransactionType(Transaction.GetTransactionType(ApplicationEnum.VoiceAutoRecordDestroyed)));
            // An empty code maps to Unknown rather than throwing.
            Assert.Equal(ApplicationEnum.Unknown, Transaction.GetTransactionType(""));
            // Tracker has no transaction type code, so the reverse lookup returns null.
            Assert.Null(Transaction.GetTransactionType(ApplicationEnum.Tracker));
        }
    }
}
