/*
 * Carries one profile setting in typed form into TransferProfileSettingsDataAccess, which casts
 * its enum members to int for Create and Update. Its fields map one-to-one onto
 * TransferProfileSettingItem.
 */
using System;
using Trace.Integration.Export.Admin.Profiles.DataAccess;

namespace Trace.Integration.Export.Admin.Profiles
{
    public class TransferProfileParams
    {
        public Guid TransferProfileSettingId { get; set; }
        public Guid TransferProfileId { get; set; }
        public ExportFileTypeEnum ExportFileType { get; set; }
        public ProcessingModeEnum ProcessingMode { get; set; }
        public TransactionTypes IncludeTransactionTypes { get; set; }
        public PatientDetailTypes IncludePatientTypes { get; set; }
        public string ConversionCss { get; set; }
        public string OutputDirectory { get; set; }
        public string TagFileNamePattern { get; set; }
        public string ImageFileNamePattern { get; set; }
        /// <summary>
        /// Both nullable: DocTypeFieldId passes through unchanged, and a null DocTypeFieldType is
        /// written as null rather than cast.
        /// </summary>
        public int? DocTypeFieldId { get; set; }
        public Common.CustomFields.FieldTypeEnum? DocTypeFieldType { get; set; }
        public TransferMethodEnum TransferMethod { get; set; }
        public string FtpAddress { get; set; }
        public string FtpDirectory { get; set; }
        public string FtpUserId { get; set; }
        public string FtpPassword { get; set; }
        public bool IncludeOutboundFaxConfirmation { get; set; }
        public bool IncludeOutboundFaxConfirmationAndFirstPageOnly { get; set; }
        public bool IncludeTagFile { get; set; }
    }
}
