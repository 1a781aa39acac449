using System;

namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// The demographics of one patient tied to an HL7 visit, as GetPatientDemographicsByHL7Visit
    /// returns them.
    /// </summary>
    public class PatientSystemIndexedItem
    {
        public int? HL7_VisitID { get; set; }
        public int? VisitID { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }
        public DateTime? PatientDob { get; set; }
        public string MedicalRecordNumber { get; set; }
        public string PatientAccountNumber { get; set; }
    }
}
