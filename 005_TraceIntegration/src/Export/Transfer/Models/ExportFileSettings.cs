/*
 * Groups the values one file export of a queued transaction needs: the queue wrapper and entry id,
 * tracking number, media folder, output path, transfer method with FTP details, fax-confirmation
 * flags and an attachment file-name root. It has no logic or defaults, so each property stays
 * null, zero or false until it is set.
 */
using Trace.Integration.Export.Admin.Profiles;

using System.IO;

namespace Trace.Integration.Export.Transfer.Models
{
    class ExportFileSettings
    {
        public TransferQueue transferQueue { get; set; }
        public string trackingNumber { get; set; }
        public DirectoryInfo mediaDirectory { get; set; }
        public int transferQueueId { get; set; }

        public string outputPath { get; set; }
        public TransferMethodEnum transferMethod { get; set; }
        public string ftpAddress { get; set; }
        public string ftpDirectory { get; set; }
        public string ftpUserId { get; set; }
        public string ftpPassword { get; set; }
        public bool isFaxConfirmationSheetRequired { get; set; }
        public bool isIncludeOutboundFaxConfirmationAndFirstPageOnly { get; set; }

        public string outputAttachmentFileNameRoot { get; set; }
    }
}
