using Trace.Integration.Export.Transactions.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Transactions
{
    /// <summary>
    /// Thin wrapper that reads patient page data from the Aldavo database for the current server.
    /// </summary>
    public class TraceData
    {
        public TraceData(Server curServer)
        {
            CurrentServer = curServer;
        }

        private Server CurrentServer { get; }

        public string GetPatientPages(int trackingNumber, int patientNumber)
        {
            var transDal = new TransactionsDataAccess(CurrentServer.AldavoDb);
            return transDal.GetPatientPages(trackingNumber, patientNumber);
        }
    }
}
