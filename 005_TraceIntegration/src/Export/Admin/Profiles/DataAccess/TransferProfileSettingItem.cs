/*
 * Holds one settings row of a transfer profile as read from the database. Enum-backed choices are
 * kept here as plain ints, whereas TransferProfileParams uses the enum types.
 */
using System;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferProfileSettingItem
    {
        public Guid TransferProfileSettingID { get; set; }
        public Guid TransferProfileID { get; set; }
        public int ExportFileType { get; set; }
        public int ProcessingMode { get; set; }
        public int IncludeTransactionTypes { get; set; }
        public int IncludePatientTypes { get; set; }
        public string ConversionCSS { get; set; }
        public string OutputDirectory { get; set; }
        public string TagFileNamePattern { get; set; }
        public string ImageFileNamePattern { get; set; }
        /// <summary>
        /// Nullable, so a database NULL stays null. TransferProfileSettingsDataAccess writes null
        /// here when the params' DocTypeFieldType has no value.
        /// </summary>
        public int? DocTypeFieldID { get; set; }
        public int? DocTypeFieldType { get; set; }
        public int TransferMethod { get; set; }
        public string FtpAddress { get; set; }
        public string FtpDirectory { get; set; }
        public string FtpUserID { get; set; }
        public string FtpPassword { get; set; }
        public bool IncludeOutboundFaxConfirmation { get; set; }
        public bool IncludeOutboundFaxConfirmationAndFirstPageOnly { get; set; }
        public bool IncludeTagFile { get; set; }
    }
}
