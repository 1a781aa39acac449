using System;

namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// This class models insurance information for an extended patient information tag
    /// </summary>
    public class PatientExtendedInsuranceDataItem
    {
        /// <summary>
        /// One insurance policy on a visit; dates are nullable when the source omits them.
        /// </summary>
        public string CompanyName { get; set; }
        public string PolicyNumber { get; set; }
        public string GroupNumber { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
