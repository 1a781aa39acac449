/*
 * Document indexing outcome codes from 0 to 7. Pending and submission states come first, then four
 * failure kinds, with DocumentIndexingSuccess last at 7.
 */
namespace Trace.Common.Transactions
{
    public enum DocumentIndexingStatus
    {
        DocumentSubmissionPending = 0,
        DocumentCouldNotBeSubmittedForIndexing = 1,
        DocumentSubmittedForIndexing = 2,
        DocumentIndexingTimeout = 3,
        DocumentIndexingGeneralFailure = 4,
        DocumentIndexingExtractionFailure = 5,
        DocumentIndexingClassificationFailure = 6,
        DocumentIndexingSuccess = 7
    }
}
