namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// This class models HL7 specific patient data
    /// </summary>
    public class Hl7ExtendedPatientData
    {
        /// <summary>
        /// HL7-only values returned for a single HL7 visit.
        /// </summary>
        public string PatientType { get; set; }
        public string Service { get; set; }
    }
}
