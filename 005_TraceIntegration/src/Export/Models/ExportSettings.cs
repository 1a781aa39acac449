/*
 * Groups the settings an export run works from: the queue, file type and transfer method, FTP
 * details, naming patterns, folders and optional indexing filters.
 */
using LandaRen.Core.Servers;
using Trace.Common.CustomFields;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Transfer;

namespace Trace.Integration.Export.Models
{
    public class ExportSettings
    {
	    public TransferQueue TransferQueue { get; set; }

		public ExportFileTypeEnum ExportFileType { get; set; }

		public TransferMethodEnum TransferMethod { get; set; }

	    public bool IsFaxConfirmationSheetRequired { get; set; }

		public bool IsIncludeOutboundFaxConfirmationAndFirstPageOnly { get; set; }

		public bool IncludeTagFile { get; set; }

		public Server CurrentServer { get; set; }

		public string StyleSheetFullPath { get; set; }

		public FtpParameters FtpParams { get; set; }

		public string TagFileNamingPattern { get; set; }

		public string ImageNamingPattern { get; set; }

		public string OutputFolder { get; set; }

		public string TemporaryFolder { get; set; }

	    public bool IsIndexedMode { get; set; }

		/// <summary>
		/// A null DocTypeId or FieldType means no value was supplied.
		/// </summary>
		public int? DocTypeId { get; set; }

		public FieldTypeEnum? FieldType { get; set; }

		/// <summary>
		/// Only stored here; nothing in this class computes or checks it.
		/// </summary>
		public bool AreValid { get; set; }
    }
}
