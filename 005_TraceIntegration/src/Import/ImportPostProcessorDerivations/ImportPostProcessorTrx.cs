using System;
using Trace.Common.Transactions.Transcriptions;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    /// <summary>
    /// Closes the transcription request that produced this import and points it at the new tracking
    /// number.
    /// </summary>
    public class ImportPostProcessorTrx : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            // point the transcription request to this transaction
            DocumentTransactionDataAccess da = new DocumentTransactionDataAccess(this.CurrentServer.AldavoDb);
            // Any exception recorded on the file marks the request FailedToImport; otherwise it is
            // SuccessfulImport.
            TranscriptionStatus status = this.FileInfo.LastException == null ? TranscriptionStatus.SuccessfulImport : TranscriptionStatus.FailedToImport;
            da.CloseTranscriptionRequest(this.FileInfo.RelatedTrackingNumber, this.TrackingNumber, status, DateTime.Now);
        }
    }
}
