namespace Trace.Common.Clients
{
    /// <summary>
    /// Called with the result when an upload finishes.
    /// </summary>
    public delegate void FileUploadCompletedEventHandler(FileUploadResult uploadResult);

    /// <summary>
    /// The values are implicit, so they do not match those in TraceProductLicenses.
    /// </summary>
    public enum ApplicationTypes { PixCert, TVOD, ScreenRecording, Tracker }

    /// <summary>
    /// The value is stored as an int. PixCert names the same values Print, Import, Screenshot,
    /// Clipboard and Pdf (a file handed over on the command line is an import).
    /// </summary>
    public enum CaptureTypes
    {
        Printed, Browse, Recording, ScreenRegion, CopyPaste, PrintScreen, Unknown,
        Print = Printed, Import = Browse, Screenshot = ScreenRegion, Clipboard = CopyPaste, Pdf = Browse
    }
    
    /// <summary>
    /// 0 marks an invalid field. The other values follow StandardFieldType from 1.
    /// </summary>
    public enum StandardFieldIDTypes
    {
        InvalidFieldID = 0,
        PatientLastName,
        PatientFirstName,
        AccountNumber,
        MRN,
        DOB,
        Payer,
        PatientInsuranceID,
        AdmitDate
    }
    
    /// <summary>
    /// The values are implicit from 0, so inserting a member shifts those after it.
    /// </summary>
    public enum UserFlagTypes
    {
        BaseUri,
        IsAllowHomeModeEnabled,
        IsDemoModeEnabled,
        IsManualFaxEntryEnabled,
        IsFaxValidationRequired,
        IsPatientIndexingRequired,
        IsFaxFromCustomTextEnabled,
        CustomTextForFaxFromField
    }
}
