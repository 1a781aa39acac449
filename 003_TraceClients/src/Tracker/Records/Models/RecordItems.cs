using System;

namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// The kind of notification search a NotifySearchQuery runs.
	/// </summary>
	public enum NotificationSearchType
	{
	}

	/// <summary>
	/// A custom field a user can see, as Custom.GetFields returns it. FieldType holds the
	/// database code: T text, A date and time, D date, B yes/no, S select, L large list,
	/// N number.
	/// </summary>
	[Serializable]
	public class CustomFieldItem
	{
		public int FieldID { get; set; }
		public string FieldName { get; set; }
		public string FieldType { get; set; }
	}

	/// <summary>
	/// A note on a transaction, as VCNotes_Retrieve returns it.
	/// </summary>
	public class CommentItem
	{
	}

	/// <summary>
	/// A transaction listed for combining; Position is its place in the combined document.
	/// </summary>
	public class CombinedTransactionItem
	{
		public int Position { get; set; }
	}

	/// <summary>
	/// One patient of a transaction listed for combining.
	/// </summary>
	public class CombineTransactionPatientItem
	{
		public int TrackingNumber { get; set; }
		public int PatientNumber { get; set; }
		public DateTime TransactionDate { get; set; }
		public string TransactionType { get; set; }
		public string Pages { get; set; }
		public string PatientName { get; set; }
		public DateTime? PatientDob { get; set; }
		public string AccountNumber { get; set; }
		public string MRN { get; set; }
		public int Position { get; set; }
	}

	/// <summary>
	/// A saved search or worklist of any user or team, for the administration listing.
	/// </summary>
	public class AdminSavedSearchItem
	{
		public string Type { get; set; }
		public Guid ID { get; set; }
		public string UserID { get; set; }
		public string TeamID { get; set; }
		public string UserName { get; set; }
		public string UserTeam { get; set; }
		public string HospitalName { get; set; }
		public string SearchLabel { get; set; }
		public byte[] SearchEntry { get; set; }
		public int Position { get; set; }
	}
}
