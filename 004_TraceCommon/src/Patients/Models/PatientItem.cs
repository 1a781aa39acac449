/*
 * Holds a patient as entered for indexing: visit links, demographics, insurance, comments, page
 * association, state, custom fields and a validity flag. Patient.Create reads IsValid, then
 * IsUsingExistingVisit, to choose between linking to an existing visit and creating a new record.
 * Ordering, equality and hashing all rest on the same seven fields, compared in this order: last
 * name, first name, account number, medical record number, date of birth, payer and insurance ID.
 * Visit IDs, comments, page association, state, custom fields and both flags take no part, so two
 * items that differ only in those fields are equal.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.ObjectModel;
using Trace.Common.CustomFields;

namespace Trace.Common.Patients.Models
{
	/// <summary>
	/// Whole-object serialization also covers the Collection&lt;CustomFieldEntry&gt; and
	/// PatientDataStateEnum members, so those types must be serializable too.
	/// </summary>
	[Serializable]
	public class PatientItem : System.IComparable<PatientItem>
    {
        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.IsUsingExistingVisit
        /// </summary>
        /// 
        /// <remarks>
        /// This is a flag used to surmise if patient is being added within an existing visit.
        /// </remarks>
        ///-------------------------------------------------------------     
        #region IsUsingExistingVisit
        public Boolean IsUsingExistingVisit { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.HL7VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region HL7VisitID
        public int? HL7VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.VisitID
        /// </summary>
        ///-------------------------------------------------------------     
        #region VisitID
        public int? VisitID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.LastName
        /// </summary>
        ///-------------------------------------------------------------     
        #region LastName
        public string LastName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.FirstName
        /// </summary>
        ///-------------------------------------------------------------     
        #region FirstName
        public string FirstName { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.AccountNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region AccountNumber
        public string AccountNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.MedicalRecordNumber
        /// </summary>
        ///-------------------------------------------------------------     
        #region MedicalRecordNumber
        public string MedicalRecordNumber { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.Dob
        /// </summary>
        ///-------------------------------------------------------------     
        #region Dob
        public DateTime? Dob { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.AdmitDate
        /// </summary>
        ///-------------------------------------------------------------     
        #region AdmitDate
        public DateTime? AdmitDate { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.Payer
        /// </summary>
        ///-------------------------------------------------------------     
        #region Payer
        public string Payer { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.InsuranceID
        /// </summary>
        ///-------------------------------------------------------------     
        #region InsuranceID
        public string InsuranceID { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.Comments
        /// </summary>
        ///-------------------------------------------------------------     
        #region Comments
        public string Comments { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.PageAssociation
        /// </summary>
        ///-------------------------------------------------------------     
        #region PageAssociation
        public string PageAssociation { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.State
        /// </summary>
        ///-------------------------------------------------------------     
        #region State
        public PatientDataStateEnum State { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.CustomFields
        /// </summary>
        ///-------------------------------------------------------------     
        #region CustomFields
        public Collection<CustomFieldEntry> CustomFields { get; set; }
        #endregion

        ///-------------------------------------------------------------  
        /// <summary>
        /// Trace.Common.Patients.Models.PatientItem.IsValid
        /// </summary>
        /// 
        /// <remarks>
        /// This property indicates whether or not a patient is 'valid' or not. Validity is ultimately defined by the server, though this property is set from the server
        /// objects on the client side.
        /// </remarks>
        ///-------------------------------------------------------------     
        #region IsValid
        public Boolean IsValid { get; set; }
        #endregion

        /// <summary>
        /// Hash uses the same name and demographic fields that equality compares.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash joins the seven fields with '|' and hashes the resulting string; a null
            // formats as nothing. For example, LastName "Doe" and FirstName "Jan" with the rest
            // null give "Doe|Jan|||||". Because null and "" format alike, items that differ only
            // in that way share a hash while CompareTo calls them unequal; such a collision is
            // allowed. Dob formats using the current culture. String hash codes are not guaranteed
            // stable across processes, so this value should not be stored.
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", LastName, FirstName, AccountNumber, MedicalRecordNumber, Dob, Payer, InsuranceID).GetHashCode();
        }

        /// <summary>
        /// Equality uses the name and demographic comparison, the same fields used by the hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The as cast yields null both when obj is null and when obj is not a PatientItem.
            PatientItem other = obj as PatientItem;
            // In either of those cases the objects cannot be equal.
            if (other == null)
                return false;

            // Delegating to CompareTo keeps equality consistent with sort order and with the hash
            // fields.
            return this.CompareTo(other) == 0;
        }

        /// <summary>
        /// The first field that differs decides the result; later fields only break ties. A result
        /// of zero means all seven fields match.
        /// </summary>
        public int CompareTo(PatientItem other)
        {
            // The class defines no == operator, so this is a reference check that short-circuits
            // when both sides are the same instance.
            if (this == other)
                return 0;
            // A non-null item sorts after null, as IComparable expects.
            if (other == null)
                return 1;

            int compare;
            // CompareOrdinal compares character codes, is case-sensitive and ignores culture, and
            // it orders null before any string. For example, "Smith" against "smith" compares 'S'
            // (83) with 's' (115), which gives a negative result.
            compare = System.String.CompareOrdinal(this.LastName, other.LastName);
            // A nonzero result is returned as is, not scaled to -1 or 1, so callers should test
            // only its sign.
            if (compare != 0)
                return compare;

            compare = System.String.CompareOrdinal(this.FirstName, other.FirstName);
            if (compare != 0)
                return compare;

            // Account numbers compare as text, so "10" sorts before "9" because '1' (49) is less
            // than '9' (57).
            compare = System.String.CompareOrdinal(this.AccountNumber, other.AccountNumber);
            if (compare != 0)
                return compare;

            compare = System.String.CompareOrdinal(this.MedicalRecordNumber, other.MedicalRecordNumber);
            if (compare != 0)
                return compare;

            // Nullable.Compare orders a missing Dob before any date and treats two missing dates
            // as equal. Otherwise it compares the DateTime ticks and ignores DateTimeKind.
            compare = System.Nullable.Compare(this.Dob, other.Dob);
            if (compare != 0)
                return compare;

            compare = System.String.CompareOrdinal(this.Payer, other.Payer);
            if (compare != 0)
                return compare;

            // The insurance ID is the final tie-breaker, and its result is returned directly.
            return System.String.CompareOrdinal(this.InsuranceID, other.InsuranceID);
        }
    }
}
