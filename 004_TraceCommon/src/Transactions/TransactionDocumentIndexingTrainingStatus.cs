/*
 * Training request state. Unknown is -1, so the default 0 reads as NotRequested.
 */
namespace Trace.Common.Transactions
{
    public enum TransactionDocumentIndexingTrainingStatus
    {
        Unknown = -1,
        NotRequested = 0,
        Requested = 1
    }
}
