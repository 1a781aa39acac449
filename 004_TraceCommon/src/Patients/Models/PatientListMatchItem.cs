using System;
using System.Linq;
using Newtonsoft.Json;

namespace Trace.Common.Patients.Models
{
    /// <summary>
    /// This class is a very small server-side object for use in communicating a piece of patient indexing data
    /// from server to client side
    /// </summary>
	public class PatientListMatchItem
    {
        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.IsHL7Data
        /// </summary>
        ///-------------------------------------------------------------     
        #region IsHL7Data
        public Boolean IsHL7Data { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.HL7_VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region HL7_VisitID
        public int? HL7_VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region VisitID
        public int? VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.PatientLastName
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientLastName
        public string PatientLastName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.PatientFirstName
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientFirstName
        public string PatientFirstName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.MedicalRecordNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region MedicalRecordNumber
        public string MedicalRecordNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.PatientDOB
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientDOB
        public DateTime? PatientDOB { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.InsuranceID
        /// </summary>
        ///-------------------------------------------------------------     
        #region InsuranceID
        public string InsuranceID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.InsuranceCompanyName
        /// </summary>
        ///-------------------------------------------------------------     
        #region InsuranceCompanyName
        public string InsuranceCompanyName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.AdmitDate
        /// </summary>
        ///-------------------------------------------------------------     
        #region AdmitDate
        public DateTime? AdmitDate { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.AccountNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region AccountNumber
        public string AccountNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.PrimaryPatientID
        /// </summary>
        ///-------------------------------------------------------------     
        #region PrimaryPatientID
        public string PrimaryPatientID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientListMatchItem.hl7ImageMark
        /// </summary>
        ///-------------------------------------------------------------     
        #region ImageMark
        public string hl7ImageMark { get; set; }
        #endregion
    }
}
