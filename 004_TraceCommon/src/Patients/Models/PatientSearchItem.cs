/*
 * Carries a patient search request: the requesting user and their security groups, patient
 * criteria, a date window and a validity flag; marked serializable.
 */
using System;
using System.Collections.ObjectModel;

namespace Trace.Common.Patients.Models
{
	[Serializable]
	public class PatientSearchItem
	{
		public string UserID { get; set; }
		public Collection<string> UserSecurityGroups { get; set; }
		public string UserAccountNumber { get; set; }
		/// <summary>
		/// Unlike the nullable dates below, an unset window reads as DateTime.MinValue, not null.
		/// </summary>
		public DateTime BeginDate { get; set; }
		public DateTime EndDate { get; set; }
		public string LastName { get; set; }
		public string FirstName { get; set; }
		public string MedicalRecordNumber { get; set; }
		public string AccountNumber { get; set; }
		public DateTime? AdmitDate { get; set; }
		public DateTime? DOB { get; set; }
		public string RelativeDateValue { get; set; }
		public Boolean IsValid { get; set; }
	}
}
