/*
 * Holds the values for writing a tag file for one queued transaction: identifiers including the
 * patient number, the doc-type field id and type, tag and image naming patterns, output,
 * stylesheet and transfer details, and the transaction type and subtype. Unlike the other settings
 * models here it is public, and it has no logic or defaults.
 */
using Trace.Common.CustomFields;
using Trace.Integration.Export.Admin.Profiles;
using System.IO;

namespace Trace.Integration.Export.Transfer.Models
{
    public class ExportTagFileSettings
    {
        public TransferQueue transferQueue { get; set; }
        public string trackingNumber { get; set; }
        public DirectoryInfo mediaDirectory { get; set; }
        public string patientNumber { get; set; }
        public int transferQueueId { get; set; }

        /// <summary>
        /// Both are nullable, matching the nullable DocTypeFieldID and DocTypeFieldType that
        /// GetExportSettings reads from a profile row.
        /// </summary>
        public int? docTypeId { get; set; }
        public FieldTypeEnum? fieldType { get; set; }

        public string tagFileNamingPattern { get; set; }
        public string imageNamingPattern { get; set; }

        public string outputPath { get; set; }
        public string styleSheetPath { get; set; }
        public string selectedStyleSheetName { get; set; }
        public ExportFileTypeEnum exportFileType { get; set; }
        public TransferMethodEnum transferMethod { get; set; }
        public string ftpAddress { get; set; }
        public string ftpDirectory { get; set; }
        public string ftpUserId { get; set; }
        public string ftpPassword { get; set; }
        public bool isFaxConfirmationSheetRequired { get; set; }
        public bool isIncludeOutboundFaxConfirmationAndFirstPageOnly { get; set; }
        public bool includeTagFile { get; set; }

        public string tranType { get; set; }
        public string subTranType { get; set; }
    }
}
