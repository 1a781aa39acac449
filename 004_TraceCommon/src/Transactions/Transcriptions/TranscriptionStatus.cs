/*
 * Transcription states from 1 to 8, then automated-transcription states from 12 to 14. 0 and 9 to
 * 11 are not members.
 */
namespace Trace.Common.Transactions.Transcriptions
{
    public enum TranscriptionStatus
    {
        New = 1,
        InProgress = 2,
        WaitingForImport = 3,
        SuccessfulImport = 4,
        FailedToImport = 5,
        FailedToDeliver = 6,
        FailedToSubmit = 7,
        UploadingToServer = 8,
        AutomatedTranscritionNew = 12,
        AutomatedTranscriptionSubmitted = 13,
        AutomatedTranscriptionRetrieved = 14
    }
}
