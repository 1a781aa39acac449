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
            Assert.Equal("FC", Transaction.GetTransactionType(ApplicationEnum.OutboundFax));
            Assert.Equal(ApplicationEnum.FaxOutbound, Transaction.GetTransactionType("FC"));
            Assert.Equal(ApplicationEnum.InboundFax, Transaction.GetTransactionType("FCI"));
            Assert.Equal(ApplicationEnum.VoiceDischarge, Transaction.GetTransactionType("AV", "CL"));
            Assert.Equal(ApplicationEnum.Voice, Transaction.GetTransactionType("AV", "XX"));
            Assert.Equal(ApplicationEnum.VoiceImported, Transaction.GetTransactionType("CCM", "IMP"));
            Assert.Equal("CCM", Transaction.GetTransactionType(ApplicationEnum.VoiceImported));
            Assert.Equal(ApplicationEnum.Unknown, Transaction.GetTransactionType(""));
            Assert.Null(Transaction.GetTransactionType(ApplicationEnum.Tracker));
        }
    }
}
