/*
 * Holds one HL7 visit's patient demographics, address, phone numbers and identifiers.
 * Patient.GetExtendedPatientInformation fills the base fields from one data access call, then
 * assigns Insurance and Diagnosis from two more calls keyed by the same visit ID.
 */
using System;
using System.Collections.Generic;

namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// This class models extended information about a patient.
    /// </summary>
    public class PatientExtendedDataItem
    {
        public string SiteId { get; set; }
        public string Mrn { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public DateTime? Dob { get; set; }
        public string Gender { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string HomePhone { get; set; }
        public string BusinessPhone { get; set; }
        public string MobilePhone { get; set; }
        public string OtherPhone { get; set; }
        public string Ssn { get; set; }
        /// <summary>
        /// The class never creates these lists, so they stay null until a producer assigns them.
        /// </summary>
        public List<PatientExtendedInsuranceDataItem> Insurance { get; set; }
        public List<PatientExtendedDiagnosticItem> Diagnosis { get; set; }
    }
}
