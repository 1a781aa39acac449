/*
 * Holds the values one export step reads for a transaction, plus an audio check based on TranType.
 */
using System.IO;

namespace Trace.Integration.Export.Models
{
	public class ExportData
	{
		public string TrackingNumber { get; set; }

		public DirectoryInfo OriginatingMediaDirectory { get; set; }

		public int TransferQueueId { get; set; }

		public string PatientNumber { get; set; }

		public string TranType { get; set; }

		public bool IsAudioExport
		{
			get
			{
				// This is an exact, case-sensitive match, so null or any other code, such as DOC,
				// gives false.
				return TranType == "MC" || TranType == "CCM" ||
					TranType == "AV";
			}
		}
	}
}
