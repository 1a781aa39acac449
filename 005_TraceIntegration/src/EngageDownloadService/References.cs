namespace Trace.Integration.EngageDownloadService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TelStrat.DownloadService")]
    public enum FilterMetaData {
        Generic1 = 0,
        Generic2 = 1,
        Generic3 = 2,
        Generic4 = 3,
        Generic5 = 4,
        Generic6 = 5,
        Generic7 = 6,
        Generic8 = 7,
        Generic9 = 8,
        Generic10 = 9,
        Generic11 = 10,
        Generic12 = 11,
        Generic13 = 12,
        Generic14 = 13,
        Generic15 = 14,
        Generic16 = 15,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="EngageDownloadService.IDownloadService")]
    public interface IDownloadService {
        
        // CODEGEN: Generating message contract since the wrapper name (DownloadRequest) of message DownloadRequest does not match the default value (DownloadVoiceFile)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/DownloadVoiceFile", ReplyAction="http://tempuri.org/IDownloadService/DownloadVoiceFileResponse")]
        RemoteFileInfo DownloadVoiceFile(DownloadRequest request);

        // CODEGEN: Generating message contract since the wrapper name (DownloadWavAndMp3Request) of message DownloadWavAndMp3Request does not match the default value (DownloadWavAndMp3Files)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/DownloadWavAndMp3Files", ReplyAction="http://tempuri.org/IDownloadService/DownloadWavAndMp3FilesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WavAndMp3Info DownloadWavAndMp3Files(DownloadWavAndMp3Request request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/DownloadMultipleVoiceFiles", ReplyAction="http://tempuri.org/IDownloadService/DownloadMultipleVoiceFilesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ZippedFileInfo DownloadMultipleVoiceFiles(MultiCallRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/DownloadMultipleVoiceFilesUID", ReplyAction="http://tempuri.org/IDownloadService/DownloadMultipleVoiceFilesUIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ZippedFileInfoUID DownloadMultipleVoiceFilesUID(MultiCallRequestUID request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/BatchDownload", ReplyAction="http://tempuri.org/IDownloadService/BatchDownloadResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        BatchDownloadResponse BatchDownload(MultiCallRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (MultiCallRequestUID) of message MultiCallRequestUID does not match the default value (BatchDownloadUID)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/BatchDownloadUID", ReplyAction="http://tempuri.org/IDownloadService/BatchDownloadUIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        BatchDownloadResponse BatchDownloadUID(MultiCallRequestUID request);
        
        // CODEGEN: Generating message contract since the wrapper name (BatchDownloadQuery) of message BatchDownloadQuery does not match the default value (BatchCancel)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/BatchCancel", ReplyAction="http://tempuri.org/IDownloadService/BatchCancelResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        DownloadResponse BatchCancel(BatchDownloadQuery request);
        
        // CODEGEN: Generating message contract since the wrapper name (BatchDownloadQuery) of message BatchDownloadQuery does not match the default value (BatchGetProgress)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/BatchGetProgress", ReplyAction="http://tempuri.org/IDownloadService/BatchGetProgressResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        BatchGetProgressResponse BatchGetProgress(BatchDownloadQuery request);
        
        // CODEGEN: Generating message contract since the wrapper name (BatchDownloadQuery) of message BatchDownloadQuery does not match the default value (BatchGetZipFile)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/BatchGetZipFile", ReplyAction="http://tempuri.org/IDownloadService/BatchGetZipFileResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        BatchZippedFileInfo BatchGetZipFile(BatchDownloadQuery request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/CombineMultipleVoiceFiles", ReplyAction="http://tempuri.org/IDownloadService/CombineMultipleVoiceFilesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RemoteFileInfo CombineMultipleVoiceFiles(CombineRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadService/CombineMultipleVoiceFilesUID", ReplyAction="http://tempuri.org/IDownloadService/CombineMultipleVoiceFilesUIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RemoteFileInfo CombineMultipleVoiceFilesUID(CombineRequestUID request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TelStrat.DownloadService")]
    public enum SearchLocation {
        Cache = 0,
        MAG1 = 1,
        MAG2 = 2,
        DVD = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TelStrat.DownloadService")]
    public enum VoiceFileFormat {
        WavFormat = 0,
        Mp3Format = 1,
    }
}
