/*
 * Records an export of a transaction as an audit event in the database named by the server's
 * AldavoDb, with the change described as XML.
 */
#nullable enable
using System.Xml.Linq;
using Trace.Common.Auditing;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Utilities
{
    public class Auditing
    {
        public Server CurrentServer { get; set; }

        public Auditing(Server curServer)
        {
            CurrentServer = curServer;
        }

        public void AuditExport(string userId, int trackingNumber, ApplicationEnum application, int? patientNumber, int? visitId, int? hl7VisitId)
        {
            // Null patient, visit or HL7 visit ids are written as -1, and the Notes text names the
            // patient number or, when that is null, says the whole transaction was submitted.
            var changeElement = new XElement("Changes",
                new XElement("Change", new XAttribute("group", "Transaction"),
                new XElement("Export", new XAttribute("patientNumber", patientNumber ?? -1), new XAttribute("visitID", visitId ?? -1), new XAttribute("hl7VisitID", hl7VisitId ?? -1))),
                new XElement("Notes", patientNumber != null ? 
                    "Export Patient #" + patientNumber : 
                    "Whole transaction submitted - no patient data"));

            Audit.InsertAuditEvent(CurrentServer.AldavoDb, AuditChangeType.TransactionExport, false,
                userId, trackingNumber, application, visitId, hl7VisitId, changeElement.GetXmlNode());
        }
    }
}
