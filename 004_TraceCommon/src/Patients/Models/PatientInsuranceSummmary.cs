namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// quick model of data that gives an overview of the patient insurance on a visit
    /// </summary>
    public class PatientInsuranceSummmary
    {
        public string PolicyNumber { get; set; }
        public string InsuranceCompanyName { get; set; }
        /// <summary>
        /// Orders multiple insurances on the same visit.
        /// </summary>
        public int SequenceNumber { get; set; }
    }
}
