/*
 * Summarizes one patient record: visit identifiers, insurance, demographics, page range, service
 * code and completion date.
 */
using System;

namespace Trace.Common.Patients.Models
{
	public class PatientSummaryItem
	{
		/// <summary>
		/// TrackNo and PatientNo are not nullable, so an unset value reads as 0; the visit IDs and
		/// dates below use null instead.
		/// </summary>
		public int TrackNo { get; set; }
		public int PatientNo { get; set; }
		public int? Hl7_VisitId { get; set; }
		public int? VisitId { get; set; }
		public string PatientId { get; set; }
		public string PatientAccountNumber { get; set; }
		public DateTime? AdmitDate { get; set; }
		public string InsuranceCompanyName { get; set; }
		public string PolicyNumber { get; set; }
		public string PatientLastName { get; set; }
		public string PatientFirstName { get; set; }
		public string MedicalRecordNumber { get; set; }
		public DateTime? PatientDob { get; set; }
		public string PageRange { get; set; }
		public string PatientType { get; set; }
		public string ServiceCode { get; set; }
		public DateTime? DateCompleted { get; set; }
	}
}
