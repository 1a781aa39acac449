namespace Trace.Integration.EngageDownloadService
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CombineRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class CombineRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool AGC;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool BeepToneFilter;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public VoiceFileFormat FileFormat;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileNameFormat;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool GSMEncoding;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public SearchLocation Location;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MAG2Name;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] Ports;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public System.DateTime[] StartTimes;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public System.DateTime[] UtcEndTimes;
        
        public CombineRequest()
        {
        }
        
        public CombineRequest(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, string[] Ports, System.DateTime[] StartTimes, System.DateTime[] UtcEndTimes)
        {
            this.AGC = AGC;
            this.BeepToneFilter = BeepToneFilter;
            this.FileFormat = FileFormat;
            this.FileNameFormat = FileNameFormat;
            this.GSMEncoding = GSMEncoding;
            this.Location = Location;
            this.MAG2Name = MAG2Name;
            this.Ports = Ports;
            this.StartTimes = StartTimes;
            this.UtcEndTimes = UtcEndTimes;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CombineRequestUID", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class CombineRequestUID
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool AGC;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool BeepToneFilter;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public VoiceFileFormat FileFormat;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileNameFormat;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool GSMEncoding;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public SearchLocation Location;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MAG2Name;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public System.DateTime[] StartTimes;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] UIDs;
        
        public CombineRequestUID()
        {
        }
        
        public CombineRequestUID(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, System.DateTime[] StartTimes, string[] UIDs)
        {
            this.AGC = AGC;
            this.BeepToneFilter = BeepToneFilter;
            this.FileFormat = FileFormat;
            this.FileNameFormat = FileNameFormat;
            this.GSMEncoding = GSMEncoding;
            this.Location = Location;
            this.MAG2Name = MAG2Name;
            this.StartTimes = StartTimes;
            this.UIDs = UIDs;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DownloadServiceClient : System.ServiceModel.ClientBase<IDownloadService>, IDownloadService
    {
        
        public DownloadServiceClient()
        {
        }
        
        public DownloadServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public DownloadServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public DownloadServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public DownloadServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        RemoteFileInfo IDownloadService.DownloadVoiceFile(DownloadRequest request)
        {
            return base.Channel.DownloadVoiceFile(request);
        }

        public int DownloadVoiceFile(bool AGC, bool BeepToneFilter, bool BypassDecoding, FilterKeys[] CallFilters, string Extension, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, string Port, string Remarks1, string UID, System.DateTime UtcEndTime, out string ErrorMessage, out string FileName, out string FormattedFileName, out long Length, out string OriginalLocation, out bool Sucess, out System.IO.Stream FileByteStream)
        {
            DownloadRequest inValue = new DownloadRequest();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.BypassDecoding = BypassDecoding;
            inValue.CallFilters = CallFilters;
            inValue.Extension = Extension;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.Port = Port;
            inValue.Remarks1 = Remarks1;
            inValue.UID = UID;
            inValue.UtcEndTime = UtcEndTime;
            RemoteFileInfo retVal = ((IDownloadService)(this)).DownloadVoiceFile(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            FormattedFileName = retVal.FormattedFileName;
            Length = retVal.Length;
            OriginalLocation = retVal.OriginalLocation;
            Sucess = retVal.Sucess;
            FileByteStream = retVal.FileByteStream;
            return retVal.ErrorCode;
        }

        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        WavAndMp3Info IDownloadService.DownloadWavAndMp3Files(DownloadWavAndMp3Request request)
        {
            return base.Channel.DownloadWavAndMp3Files(request);
        }

        public int DownloadWavAndMp3Files(bool AGC, bool BeepToneFilter, int BitRate, SearchLocation Location, string MAG2Name, string Port, string UID, System.DateTime UtcEndTime, out string ErrorMessage, out string FileName, out long Length, out string OriginalLocation, out bool Success, out System.IO.Stream ZippedByteStream)
        {
            DownloadWavAndMp3Request inValue = new DownloadWavAndMp3Request();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.BitRate = BitRate;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.Port = Port;
            inValue.UID = UID;
            inValue.UtcEndTime = UtcEndTime;
            WavAndMp3Info retVal = ((IDownloadService)(this)).DownloadWavAndMp3Files(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            Length = retVal.Length;
            OriginalLocation = retVal.OriginalLocation;
            Success = retVal.Success;
            ZippedByteStream = retVal.ZippedByteStream;
            return retVal.ErrorCode;
        }

        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        ZippedFileInfo IDownloadService.DownloadMultipleVoiceFiles(MultiCallRequest request)
        {
            return base.Channel.DownloadMultipleVoiceFiles(request);
        }

        public int DownloadMultipleVoiceFiles(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, ref string[] Ports, ref System.DateTime[] UtcEndTimes, out string ErrorMessage, out string FileName, out long Length, out string[] PortsNotDownloaded, out bool Sucess, out System.DateTime[] UtcEndTimesNotDownloaded, out string[] VoiceFiles, out System.IO.Stream FileByteStream)
        {
            MultiCallRequest inValue = new MultiCallRequest();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.Ports = Ports;
            inValue.UtcEndTimes = UtcEndTimes;
            ZippedFileInfo retVal = ((IDownloadService)(this)).DownloadMultipleVoiceFiles(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            Length = retVal.Length;
            Ports = retVal.Ports;
            PortsNotDownloaded = retVal.PortsNotDownloaded;
            Sucess = retVal.Sucess;
            UtcEndTimes = retVal.UtcEndTimes;
            UtcEndTimesNotDownloaded = retVal.UtcEndTimesNotDownloaded;
            VoiceFiles = retVal.VoiceFiles;
            FileByteStream = retVal.FileByteStream;
            return retVal.ErrorCode;
        }

        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        ZippedFileInfoUID IDownloadService.DownloadMultipleVoiceFilesUID(MultiCallRequestUID request)
        {
            return base.Channel.DownloadMultipleVoiceFilesUID(request);
        }

        public int DownloadMultipleVoiceFilesUID(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, ref string[] UIDs, out string ErrorMessage, out string FileName, out long Length, out string[] Ports, out bool Sucess, out string[] UIDsNotDownloaded, out System.DateTime[] UtcEndTimes, out string[] VoiceFiles, out System.IO.Stream FileByteStream)
        {
            MultiCallRequestUID inValue = new MultiCallRequestUID();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.UIDs = UIDs;
            ZippedFileInfoUID retVal = ((IDownloadService)(this)).DownloadMultipleVoiceFilesUID(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            Length = retVal.Length;
            Ports = retVal.Ports;
            Sucess = retVal.Sucess;
            UIDs = retVal.UIDs;
            UIDsNotDownloaded = retVal.UIDsNotDownloaded;
            UtcEndTimes = retVal.UtcEndTimes;
            VoiceFiles = retVal.VoiceFiles;
            FileByteStream = retVal.FileByteStream;
            return retVal.ErrorCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BatchDownloadResponse IDownloadService.BatchDownload(MultiCallRequest request)
        {
            return base.Channel.BatchDownload(request);
        }
        
        public int BatchDownload(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, string[] Ports, System.DateTime[] UtcEndTimes, out string ErrDescription, out string ZipFileName)
        {
            MultiCallRequest inValue = new MultiCallRequest();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.Ports = Ports;
            inValue.UtcEndTimes = UtcEndTimes;
            BatchDownloadResponse retVal = ((IDownloadService)(this)).BatchDownload(inValue);
            ErrDescription = retVal.ErrDescription;
            ZipFileName = retVal.ZipFileName;
            return retVal.ErrCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BatchDownloadResponse IDownloadService.BatchDownloadUID(MultiCallRequestUID request)
        {
            return base.Channel.BatchDownloadUID(request);
        }
        
        public int BatchDownloadUID(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, string[] UIDs, out string ErrDescription, out string ZipFileName)
        {
            MultiCallRequestUID inValue = new MultiCallRequestUID();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.UIDs = UIDs;
            BatchDownloadResponse retVal = ((IDownloadService)(this)).BatchDownloadUID(inValue);
            ErrDescription = retVal.ErrDescription;
            ZipFileName = retVal.ZipFileName;
            return retVal.ErrCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        DownloadResponse IDownloadService.BatchCancel(BatchDownloadQuery request)
        {
            return base.Channel.BatchCancel(request);
        }
        
        public int BatchCancel(string ZipFileName, out string ErrDescription)
        {
            BatchDownloadQuery inValue = new BatchDownloadQuery();
            inValue.ZipFileName = ZipFileName;
            DownloadResponse retVal = ((IDownloadService)(this)).BatchCancel(inValue);
            ErrDescription = retVal.ErrDescription;
            return retVal.ErrCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BatchGetProgressResponse IDownloadService.BatchGetProgress(BatchDownloadQuery request)
        {
            return base.Channel.BatchGetProgress(request);
        }
        
        public int BatchGetProgress(string ZipFileName, out string ErrDescription, out int ProcessedFileCount, out int TotalFileCount)
        {
            BatchDownloadQuery inValue = new BatchDownloadQuery();
            inValue.ZipFileName = ZipFileName;
            BatchGetProgressResponse retVal = ((IDownloadService)(this)).BatchGetProgress(inValue);
            ErrDescription = retVal.ErrDescription;
            ProcessedFileCount = retVal.ProcessedFileCount;
            TotalFileCount = retVal.TotalFileCount;
            return retVal.ErrCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BatchZippedFileInfo IDownloadService.BatchGetZipFile(BatchDownloadQuery request)
        {
            return base.Channel.BatchGetZipFile(request);
        }
        
        public int BatchGetZipFile(string ZipFileName, out string ErrorMessage, out string FileName, out long Length, out string[] PortsNotDownloaded, out bool Sucess, out string[] UIDsNotDownloaded, out System.DateTime[] UtcEndTimesNotDownloaded, out string[] VoiceFiles, out System.IO.Stream FileByteStream)
        {
            BatchDownloadQuery inValue = new BatchDownloadQuery();
            inValue.ZipFileName = ZipFileName;
            BatchZippedFileInfo retVal = ((IDownloadService)(this)).BatchGetZipFile(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            Length = retVal.Length;
            PortsNotDownloaded = retVal.PortsNotDownloaded;
            Sucess = retVal.Sucess;
            UIDsNotDownloaded = retVal.UIDsNotDownloaded;
            UtcEndTimesNotDownloaded = retVal.UtcEndTimesNotDownloaded;
            VoiceFiles = retVal.VoiceFiles;
            FileByteStream = retVal.FileByteStream;
            return retVal.ErrorCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        RemoteFileInfo IDownloadService.CombineMultipleVoiceFiles(CombineRequest request)
        {
            return base.Channel.CombineMultipleVoiceFiles(request);
        }
        
        public int CombineMultipleVoiceFiles(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, string[] Ports, System.DateTime[] StartTimes, System.DateTime[] UtcEndTimes, out string ErrorMessage, out string FileName, out string FormattedFileName, out long Length, out string OriginalLocation, out bool Sucess, out System.IO.Stream FileByteStream)
        {
            CombineRequest inValue = new CombineRequest();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.Ports = Ports;
            inValue.StartTimes = StartTimes;
            inValue.UtcEndTimes = UtcEndTimes;
            RemoteFileInfo retVal = ((IDownloadService)(this)).CombineMultipleVoiceFiles(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            FormattedFileName = retVal.FormattedFileName;
            Length = retVal.Length;
            OriginalLocation = retVal.OriginalLocation;
            Sucess = retVal.Sucess;
            FileByteStream = retVal.FileByteStream;
            return retVal.ErrorCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        RemoteFileInfo IDownloadService.CombineMultipleVoiceFilesUID(CombineRequestUID request)
        {
            return base.Channel.CombineMultipleVoiceFilesUID(request);
        }
        
        public int CombineMultipleVoiceFilesUID(bool AGC, bool BeepToneFilter, VoiceFileFormat FileFormat, string FileNameFormat, bool GSMEncoding, SearchLocation Location, string MAG2Name, System.DateTime[] StartTimes, string[] UIDs, out string ErrorMessage, out string FileName, out string FormattedFileName, out long Length, out string OriginalLocation, out bool Sucess, out System.IO.Stream FileByteStream)
        {
            CombineRequestUID inValue = new CombineRequestUID();
            inValue.AGC = AGC;
            inValue.BeepToneFilter = BeepToneFilter;
            inValue.FileFormat = FileFormat;
            inValue.FileNameFormat = FileNameFormat;
            inValue.GSMEncoding = GSMEncoding;
            inValue.Location = Location;
            inValue.MAG2Name = MAG2Name;
            inValue.StartTimes = StartTimes;
            inValue.UIDs = UIDs;
            RemoteFileInfo retVal = ((IDownloadService)(this)).CombineMultipleVoiceFilesUID(inValue);
            ErrorMessage = retVal.ErrorMessage;
            FileName = retVal.FileName;
            FormattedFileName = retVal.FormattedFileName;
            Length = retVal.Length;
            OriginalLocation = retVal.OriginalLocation;
            Sucess = retVal.Sucess;
            FileByteStream = retVal.FileByteStream;
            return retVal.ErrorCode;
        }
    }
}
