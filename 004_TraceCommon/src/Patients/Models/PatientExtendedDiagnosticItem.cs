namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// This class models patient visit diagnosis information
    /// </summary>
    public class PatientExtendedDiagnosticItem
    {
        /// <summary>
        /// One row of diagnosis data for an HL7 visit.
        /// </summary>
        public string DiagnosticCode { get; set; }
        public string DiagnosticDescription { get; set; }
    }
}
