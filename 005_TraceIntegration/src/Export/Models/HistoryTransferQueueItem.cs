/*
 * Row shape for a transfer queue record joined with submitter and patient details, with Status
 * held as text rather than the numeric code used by TransferQueueItem.
 */
using System;

namespace Trace.Integration.Export.Models
{
	public class HistoryTransferQueueItem
	{
		public int TransferQueueID { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateFailed { get; set; }

		public DateTime? DateProcessed { get; set; }

		public string Status { get; set; }

		public string UserID_SubmittedBy { get; set; }

		public int TrackingNumber { get; set; }

		/// <summary>
		/// Nullable because queue entries can have no patient number, as CreateTransferQueueEntry
		/// allows.
		/// </summary>
		public int? PatientNumber { get; set; }

		public Guid TransferProfileID { get; set; }

		public string SubmitterFirstName { get; set; }

		public string SubmitterLastName { get; set; }

		public string HomeTeam { get; set; }

		public string Description { get; set; }

		public string PatientFirstName { get; set; }

		public string PatientLastName { get; set; }

		public string PatientMrn { get; set; }

		public string PatientAccount { get; set; }

		public DateTime? PatientDob { get; set; }

		public string TransferNotes { get; set; }
		public string FailureReason { get; set; }
	}
}
