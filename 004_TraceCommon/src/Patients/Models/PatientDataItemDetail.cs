/*
 * Holds one row of patient indexing detail for a tracking number.
 * Patient.GetPatientCoreData(trackingNumber, patientIndex) returns a list of these from the data
 * access layer. The class has no behavior, only auto-properties, so each value is whatever the
 * producer assigned. TrackNo is a plain int and so always holds a number, while PatientNo, both
 * visit IDs, the dates, PatIndexCount and HasComment are nullable and can arrive empty. IsHL7Data
 * and IsEmpty are independent flags: nothing here ties them to HL7_VisitID, VisitID or any other
 * field, so readers should not assume they agree unless the producer sets them that way.
 */
using System;
using Newtonsoft.Json;
using System.ServiceModel;

namespace Trace.Common.Patients.Models
{
	/// <summary>
	/// [Serializable] lets runtime serializers write every field of the class, including the
	/// backing fields of these auto-properties. Today every member is a string, bool, int, int? or
	/// DateTime?, all serializable types. Any member added later must also be of a serializable
	/// type, or serializing the whole object will fail.
	/// </summary>
	[Serializable]

    /// <summary>
    /// This class defines detailed patient data to be used in the patient patient list
    /// </summary>
    public class PatientDataItemDetail
    {
        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.TrackNo
        /// </summary>
        ///-------------------------------------------------------------     
        #region TrackNo
        public int TrackNo { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PatientNo
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientNo
        public int? PatientNo { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.IsHL7Data
        /// </summary>
        ///-------------------------------------------------------------     
        #region IsHL7Data
        public bool IsHL7Data { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.IsEmpty
        /// </summary>
        ///-------------------------------------------------------------     
        #region IsEmpty
        public bool IsEmpty { get; set; }

        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.HL7_VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region HL7_VisitID
        public int? HL7_VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region VisitID
        public int? VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PatientID
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientID
        public string PatientID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PatientAccountNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientAccountNumber
        public string PatientAccountNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.AdmitDate
        /// </summary>
        ///-------------------------------------------------------------     
        #region AdmitDate
        public DateTime? AdmitDate { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.InsuranceCompanyName
        /// </summary>
        ///-------------------------------------------------------------     
        #region InsuranceCompanyName
        public string InsuranceCompanyName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PolicyNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region PolicyNumber
        public string PolicyNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PatientName
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientName
        public string PatientName { get; set; }
        #endregion

        /// <summary>
        /// This split last-name part sits beside PatientName. Nothing in this class derives either
        /// part from the full name or the full name from the parts, so whoever fills the object
        /// must keep the three consistent.
        /// </summary>
        public string PatientLastName { get; set; }
        /// <summary>
        /// This first-name part is set on its own, like the last-name part. A producer may fill
        /// only PatientName or only the parts, so consumers should check for null before joining
        /// them.
        /// </summary>
        public string PatientFirstName { get; set; }

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.MedicalRecordNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region MedicalRecordNumber
        public string MedicalRecordNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PatientDob
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatientDob
        public DateTime? PatientDob { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PageRange
        /// </summary>
        ///-------------------------------------------------------------     
        #region PageRange
        public string PageRange { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientDataItemDetail.PatIndexCount
        /// </summary>
        ///-------------------------------------------------------------     
        #region PatIndexCount
        public int? PatIndexCount { get; set; }
        #endregion

        /// <summary>
        /// This flag is a nullable Boolean, so it has three states. Null means nothing was
        /// assigned, which is different from an explicit false. Code that tests it with == true
        /// treats null the same as false.
        /// </summary>
        public Boolean? HasComment { get; set; }
    }
}
