using System.Data;
using Trace.Clients.Tracker.Auditing.DataAccess;
using Trace.Clients.Tracker.Auditing.Models;
using LandaRen.Core.Servers;

namespace Trace.Clients.Tracker.Auditing
{
    /// <summary>
    /// Thin wrapper over AuditDataAccess. Each call builds a new data-access object from the
    /// server's AldavoDb connection string, so nothing is cached between calls.
    /// </summary>
    public class AuditTrail
    {
        /// <summary>
        /// The server is stored as given. A null server only fails later, when a query method reads
        /// AldavoDb.
        /// </summary>
        public AuditTrail(Server curServer)
        {
            CurrentServer = curServer;
        }
        Server CurrentServer { get; set; }

        /// <summary>
        /// This method will return a dataset containing all of the tracking property change histories for a given tracking number
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="outputMode"></param>
        /// <returns></returns>
        public DataTable GetByTrackingNumber(int trackingNumber, bool outputMode = false)
        {
            // outputMode becomes the procedure's showOnlyViewableFields flag. The default of false
            // asks for every audited field, not just the viewable ones.
            AuditDataAccess auditDataAccess = new AuditDataAccess(CurrentServer.AldavoDb);
            return auditDataAccess.GetByTrackingNumber(trackingNumber, outputMode);
        }

        /// <summary>
        /// This method will return a table with the information needed to display the Email history modal on the calls screen.
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public DataTable GetEmailTransactionHistory(int trackingNumber)
        {
            AuditDataAccess auditDataAccess = new AuditDataAccess(CurrentServer.AldavoDb);
            return auditDataAccess.GetEmailTransactionHistory(trackingNumber);
        }

        /// <summary>
        /// This is a list of changes to the Custom tracking fields for a given tracking number and patient
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<CustomFieldAuditData> GetCustomFieldHistory(int trackingNumber, int patientNumber)
        {
            AuditDataAccess auditDataAccess = new AuditDataAccess(CurrentServer.AldavoDb);
            return auditDataAccess.GetCustomFieldHistory(trackingNumber, patientNumber);
        }
    }
}
