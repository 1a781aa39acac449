/*
 * Queue identifiers with fixed, non-contiguous numbers. Renumbering them would change what stored
 * or sent values mean.
 */
namespace Trace.Common.Queues
{
    public enum QueueNames
    {
        AzureDocumentIndexingUpdateTransactionStatus = 2,
        DocumentIndexingStartAnalysis = 11,
        AzureDocumentIndexingDownloadResults = 12,
        AzureDocumentIndexingDeleteDocument = 13,
        Import = 14
    }
}
