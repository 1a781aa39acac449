/*
 * Row shape that GetTransferQueueRecordsByStatus fills by matching column names, with a numeric
 * Status and the transaction's TranType and SubTranType codes.
 */
using System;

namespace Trace.Integration.Export.Models
{
	public class TransferQueueItem
	{
		public int TransferQueueID { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateFailed { get; set; }

		public DateTime? DateProcessed { get; set; }

		public int Status { get; set; }

		public string UserID_SubmittedBy { get; set; }

		public int TrackingNumber { get; set; }

		public int? PatientNumber { get; set; }

		public Guid TransferProfileID { get; set; }

		public string TranType { get; set; }

		public string SubTranType { get; set; }
	}
}
