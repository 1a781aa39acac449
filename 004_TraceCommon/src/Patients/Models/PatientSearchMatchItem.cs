/*
 * Describes one patient visit found by a search: demographics, visit IDs, insurance and site.
 */
using System;

namespace Trace.Common.Patients.Models
{
	[Serializable]
	public class PatientSearchMatchItem
	{
		public string PatFirstName { get; set; }
		public string PatLastName { get; set; }
		public DateTime? PatDOB { get; set; }
		public string PatAcctNo { get; set; }
		public DateTime? AdmitDate { get; set; }
		public int? VisitID { get; set; }
		public int? HL7_VisitID { get; set; }
		public string PatMRNo { get; set; }
		public string InsCompName { get; set; }
		public string PolicyNo { get; set; }
		public string PatientType { get; set; }
		public string SiteID { get; set; }
		/// <summary>
		/// Ordinal, case-sensitive match, so "unassigned" or a null PatAcctNo yields false; it has
		/// no backing field, so it is recomputed on each read rather than serialized.
		/// </summary>
		public bool IsUnassigned => string.Compare(PatAcctNo, "UNASSIGNED", StringComparison.Ordinal) == 0;
	}
}
