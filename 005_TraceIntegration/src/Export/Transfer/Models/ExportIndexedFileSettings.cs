/*
 * Holds the same export values as the plain file settings, plus what an indexed export adds:
 * stylesheet folder and name, export file type, the patient transaction XML, a page range and
 * tag-file options. It is a plain property bag with no defaults or checks.
 */
using Trace.Integration.Export.Admin.Profiles;
using System.IO;

namespace Trace.Integration.Export.Transfer.Models
{
    class ExportIndexedFileSettings
    {
        public TransferQueue transferQueue { get; set; }
        public string trackingNumber { get; set; }
        public DirectoryInfo mediaDirectory { get; set; }
        public int transferQueueId { get; set; }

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
        public string attachmentFileNameRoot { get; set; }

        /// <summary>
        /// The XmlDocument is held by reference, so changes made through this property are seen by
        /// every holder of the same document.
        /// </summary>
        public System.Xml.XmlDocument transactionPatient { get; set; }
        public string pageRange { get; set; }
        public string tagFileName { get; set; }
        public bool includeTagFile { get; set; }
    }
}
