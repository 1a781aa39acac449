/*
 * Stamps the transaction with the recording date taken from the parsed file info, using the
 * current server's database. Exceptions are not caught here.
 */
using Trace.Integration.Import.DataAccess;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessor467Audio : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            DocumentTransactionDataAccess da = new DocumentTransactionDataAccess(this.CurrentServer.AldavoDb);
            da.UpdateAudioTransactionDate(this.TrackingNumber, this.FileInfo.RecordingDate);
        }
    }
}
