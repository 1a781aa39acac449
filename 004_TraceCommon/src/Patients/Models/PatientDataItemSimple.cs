using System;
using Newtonsoft.Json;


namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// This class is a server-side simple view that is constructed to fill in a few common Patient Object properties without too much detail
    /// It does not have the full range of capabilities that the Patient class has in respect of actual object methods, it is intended to communicate
    /// backwards between the server and client in very limited contexts.
    /// </summary>
	public class PatientDataItemSimple
    {
        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.HL7_VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region HL7_VisitID
        public int? HL7_VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region VisitID
        public int? VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.PatientName
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientName
        public string PatientName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.PatientLastName
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientLastName
        public string PatientLastName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.PatientFirstName
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientFirstName
        public string PatientFirstName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.PatientAccountNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientAccountNumber
        public string PatientAccountNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.MedicalRecordNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region MedicalRecordNumber
        public string MedicalRecordNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.PatientDob
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientDob
        public DateTime? PatientDob { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.AdmitDate
        /// </summary>
        ///-------------------------------------------------------------     
        #region AdmitDate
        public DateTime? AdmitDate { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.InsuranceCompanyName
        /// </summary>
        ///-------------------------------------------------------------     
        #region InsuranceCompanyName
        public string InsuranceCompanyName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.PolicyNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region PolicyNumber
        public string PolicyNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.SiteID
        /// </summary>
        ///-------------------------------------------------------------     
        #region SiteId
        public string SiteID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemSimple.IsValid
        /// </summary>
        ///-------------------------------------------------------------     
        #region IsVaid
        public Boolean IsValid { get; set; }
        #endregion
    }
}
