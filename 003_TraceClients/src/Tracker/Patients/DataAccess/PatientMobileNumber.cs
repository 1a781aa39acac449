/*
 * Holds one mobile number row: its integer id, the number text, and an optional visit id and HL7
 * visit id.
 */
using System.Data.SqlClient;
using Dapper;
using Trace.Common.Patients.Models;

namespace Trace.Clients.Tracker.Patients.DataAccess
{
    public class PatientMobileNumber
    {
        public int PatientMobileNumbersID { get; set; }
        public string MobileNumber { get; set; }
        public int? HL7VisitID { get; set; }
        public int? VisitID { get; set; }
    }
    
}
