namespace Trace.Integration.Export.Admin.Profiles
{
    /// <summary>
    /// Numbered from 1, so a default (0) value matches no file type.
    /// </summary>
    public enum ExportFileTypeEnum
    {
        Pdf = 1,
        Tiff = 2,
        ZipPdf = 3,
        ZipTiff = 4
    }

    /// <summary>
    /// Flags: each member is its own bit, so a value can hold both detail sources at once.
    /// </summary>
    [System.Flags]
    public enum PatientDetailTypes
    {
        UserEntered = 1,
        PatientSystem = 2
    }

    public enum ProcessingModeEnum
    {
        OnCreation = 1,
        OnIndexing = 2,
        OnDemand = 3
    }

    /// <summary>
    /// Flags: each member is a distinct power of two, so types can be OR-combined and tested bit by
    /// bit; 0 selects none.
    /// </summary>
    [System.Flags]
    public enum TransactionTypes
    {
        FaxCertInbound = 1,
        FaxCertOutbound = 2,
        PixCert = 4,
        Document = 8,
        VoiceOnDemand = 16,
        VoiceAutoRecord = 32,
        VoiceAnywhere = 64,
        VoiceImported = 128,
        VoiceFaceToFace = 256
    }

    public enum TransferMethodEnum
    {
        FileCopy = 1,
        Ftp = 2
    }

    public enum TransferQueueStatus
    {
        New = 1,
        Completed = 2,
        Error = 3,
        Rejected = 4,
        PendingIguana = 5,
        // Exported and waiting for the receiving system to report Completed, Error or Rejected.
        InProgress = PendingIguana
    }

    /// <summary>
    /// The client's names for the profile's ProcessingModeEnum values.
    /// </summary>
    public enum EnumTransferProfileProcessingMode
    {
        ContinuousReal = ProcessingModeEnum.OnCreation,
        ManOnly = ProcessingModeEnum.OnDemand
    }

    /// <summary>
    /// Flags of the profile's IncludeTransactionTypes that the client checks. The fax bits are the
    /// TransactionTypes bits; the others lie above them.
    /// </summary>
    [System.Flags]
    public enum IncludeTransactionTypesBitMask
    {
        InboundFax = TransactionTypes.FaxCertInbound,
        OutboundFax = TransactionTypes.FaxCertOutbound,
        PatientAccount = 512,
        MedQuist = 1024,
        PAsstReporting = 2048,
        NuanceEditor = 4096,
        Email = 8192,
        Sms = 16384,
        SecureMessaging = 32768
    }

    /// <summary>
    /// The client's names for the profile's IncludePatientTypes bits: inbound patients come from the
    /// patient system (HL7 visits), outbound ones are user entered.
    /// </summary>
    [System.Flags]
    public enum EnumTransferProfileIncludePatientTypesBitMask
    {
        OutBound = PatientDetailTypes.UserEntered,
        InBound = PatientDetailTypes.PatientSystem
    }
}
