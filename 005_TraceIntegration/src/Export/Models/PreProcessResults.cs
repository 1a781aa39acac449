/*
 * Bundles what an export's preparation step hands back: a success flag, file paths, page range,
 * and patient and media records.
 */
using Trace.Common.Media;
using Trace.Integration.Export.Transactions.DataAccess;

namespace Trace.Integration.Export.Models
{
	internal class PreProcessResults
	{
		internal bool Success { get; set; }

		internal ExporterPaths Paths { get; set; }

		internal string PageRange { get; set; }

		internal TransferPatientInfoItem TransactionPatient { get; set; }

		internal MediaItem TransactionMediaItem { get; set; }
	}
}
