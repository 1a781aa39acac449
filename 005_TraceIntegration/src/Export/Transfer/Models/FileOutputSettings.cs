/*
 * Carries what one output write needs: the patient transaction XML, source and target paths and
 * file name, page range, stylesheet, export type, fax-confirmation flags, tracking number and
 * tag-file options. It holds data only, and every property is unset until assigned.
 */
using Trace.Integration.Export.Admin.Profiles;

namespace Trace.Integration.Export.Transfer.Models
{
    class FileOutputSettings
    {
        public System.Xml.XmlDocument transactionXmlDocPatientData { get; set; }
        public string outputPath { get; set; }
        public string originatingFullFilePath { get; set; }
        public string outputFileName { get; set; }
        public string pageRange { get; set; }
        public string styleSheetPath { get; set; }
        public string selectedStyleSheetName { get; set; }
        public ExportFileTypeEnum exportType { get; set; }
        public bool isFaxConfirmationSheetRequired { get; set; }
        public bool isIncludeOutboundFaxConfirmationAndFirstPageOnly { get; set; }
        public string trackingNumber { get; set; }
        public string outputTagFileName { get; set; }
        public bool includeTagFile { get; set; }
    }
}
