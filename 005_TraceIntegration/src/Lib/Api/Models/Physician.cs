namespace Trace.Integration.Lib.Api.Models
{
    /// <summary>
    /// Physicians are matched by ExternalId together with FacilityId. Validate requires both to be
    /// at least 1.
    /// </summary>
    public class Physician
    {
        public int PhysicianId { get; set; }
        /// <summary>
        /// Federal tax identification number
        /// </summary>
        public string FederalTaxID { get; set; }
        /// <summary>
        /// State license number
        /// </summary>
        public string StateLicenseNum { get; set; }
        /// <summary>
        /// Medicare provider number
        /// </summary>
        public string MedicareProvNum { get; set; }
        /// <summary>
        /// Medicaid provider number
        /// </summary>
        public string MedcaidProvNum { get; set; }
        /// <summary>
        /// Unique Physician Identification Number
        /// </summary>
        public string UPIN { get; set; }
        /// <summary>
        /// Employer Tax ID
        /// </summary>
        public string ETIN { get; set; }
        /// <summary>
        /// CMS National Provider ID
        /// </summary>
        public string NPI { get; set; }
        /// <summary>
        /// hospitals private id assigned for physician
        /// </summary>
        public string PIN { get; set; }
        /// <summary>
        /// Physicians full name
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// FullName of physician how they would pronounce name for verbal reports
        /// </summary>
        public string FullNamePronun { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string NameSuffix { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Fax number
        /// </summary>
        public string Fax { get; set; }
        /// <summary>
        /// Work speciality
        /// </summary>
        public string Speciality { get; set; }
        /// <summary>
        /// Physician Identifier used by the connected Hospital's system of record
        /// </summary>
        public int ExternalId { get; set; }
        /// <summary>
        /// Set when the record is hidden instead of deleted.
        /// </summary>
        public bool IsHidden { get; set; }
        /// <summary>
        /// Foreign key
        /// </summary>
        public int FacilityId { get; set; }
        public string FacilityName { get; set; }
    }
}
