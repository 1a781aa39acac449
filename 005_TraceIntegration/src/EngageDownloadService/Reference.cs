/*
 * Message contracts for the remote download service. Each request sends its options as SOAP
 * headers. Each reply that returns a recording or a zip sends its status in headers and the bytes
 * in one Stream body member, because WCF allows a Stream only as the sole body member.
 * DownloadServiceClient fills a request from its flat parameters, sends it through its channel,
 * copies the reply fields into out parameters and returns the reply's error code. The batch
 * methods are linked by ZipFileName: BatchDownload or BatchDownloadUID returns it, and
 * BatchDownloadQuery carries it to BatchGetProgress, BatchGetZipFile and BatchCancel. WCF takes
 * header names from field names, so renaming a field changes the wire contract.
 */
namespace Trace.Integration.EngageDownloadService
{
    /// <summary>
    /// Request headers of DownloadVoiceFile: one recording, found by UID (or by Port and UtcEndTime).
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class DownloadRequest
    {
        /// <summary>
        /// AGC and BeepToneFilter appear in every request contract here except BatchDownloadQuery.
        /// The client copies them unchanged from its own parameters. Being bools, they are always
        /// sent, as false when left unset.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool AGC;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool BeepToneFilter;

        /// <summary>
        /// Only this request has this header. None of the multi-call, batch or combine contracts
        /// carry it, so those operations give no way to set it.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool BypassDecoding;

        /// <summary>
        /// FilterKeys has no members, so each entry goes out as an empty element. When the
        /// XmlSerializer formats the message, IsNullable=true writes a null array as a nil element
        /// instead of leaving it out. Items use the DataContract arrays namespace so that they
        /// match what the service expects.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public FilterKeys[] CallFilters;

        /// <summary>
        /// Extension and Remarks1 exist only on this request. The client passes them through with
        /// no check, and a null goes out as a nil element.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Extension;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public VoiceFileFormat FileFormat;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileNameFormat;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool GSMEncoding;

        /// <summary>
        /// SearchLocation is an enum and so a value type. An unset field sends the enum's zero
        /// value, not an empty header.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public SearchLocation Location;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MAG2Name;

        /// <summary>
        /// Port, UID and UtcEndTime are written on every call, whichever of them the caller filled
        /// in. A null Port or UID is sent as a nil element.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Port;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Remarks1;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string UID;

        /// <summary>
        /// Because DateTime is a value type, an unset field sends DateTime.MinValue. Nothing here
        /// converts the value to UTC; it goes out with whatever DateTimeKind the caller gave it.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public System.DateTime UtcEndTime;
    }

    /// <summary>
    /// Reply of DownloadVoiceFile and the Combine operations: status headers and the recording as the body. "Sucess" is the wire name.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoteFileInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RemoteFileInfo
    {
        /// <summary>
        /// The client returns this as the int result of its wrapper method. All the other headers
        /// go out to the caller through out parameters.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrorCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorMessage;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileName;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FormattedFileName;

        /// <summary>
        /// The size arrives as a header, so a caller can know it before reading the streamed body.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OriginalLocation;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Sucess;

        /// <summary>
        /// This is the only body member (Order=0). The client hands the stream straight to the
        /// caller as an out parameter, so reading and closing it is left to the caller.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream FileByteStream;
    }

    /// <summary>
    /// Request for DownloadWavAndMp3Files. It is shaped like DownloadRequest, but BitRate takes the
    /// place of the format, encoding, naming and filter headers.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadWavAndMp3Request", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class DownloadWavAndMp3Request
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool AGC;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool BeepToneFilter;

        /// <summary>
        /// BitRate is sent exactly as given. An unset field sends 0.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int BitRate;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public SearchLocation Location;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MAG2Name;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Port;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string UID;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public System.DateTime UtcEndTime;
    }

    /// <summary>
    /// Reply for DownloadWavAndMp3Files. It spells Success with two s's and names its body
    /// ZippedByteStream. The client's out parameters use those exact names, so the two must stay in
    /// step with the wire names.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="WavAndMp3Info", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class WavAndMp3Info
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrorCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorMessage;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileName;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OriginalLocation;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Success;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream ZippedByteStream;
    }

    /// <summary>
    /// Request shared by DownloadMultipleVoiceFiles and BatchDownload. Recordings are picked by two
    /// separate arrays, Ports and UtcEndTimes, not by UID.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="MultiCallRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class MultiCallRequest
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

        /// <summary>
        /// DownloadMultipleVoiceFiles takes Ports and UtcEndTimes by ref and overwrites them with
        /// the reply's arrays of the same names. After the call, the caller's variables hold what
        /// the service returned, not what was sent.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] Ports;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public System.DateTime[] UtcEndTimes;
    }

    /// <summary>
    /// Request shared by DownloadMultipleVoiceFilesUID and BatchDownloadUID. It carries the same
    /// options as MultiCallRequest, with a single UIDs array in place of Ports and UtcEndTimes.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="MultiCallRequestUID", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class MultiCallRequestUID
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
        public string[] UIDs;
    }

    /// <summary>
    /// Reply for DownloadMultipleVoiceFiles. Headers list the ports and times that were covered and
    /// those that were not, and the zip travels as the body stream.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="ZippedFileInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ZippedFileInfo
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrorCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorMessage;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileName;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] Ports;

        /// <summary>
        /// PortsNotDownloaded and UtcEndTimesNotDownloaded come back as two separate arrays. The
        /// client neither checks nor pairs them, so a null here reaches the caller as null.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] PortsNotDownloaded;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Sucess;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public System.DateTime[] UtcEndTimes;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public System.DateTime[] UtcEndTimesNotDownloaded;

        /// <summary>
        /// VoiceFiles is a string array handed out unchanged. The client does not compare its count
        /// with Ports or with the stream contents.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] VoiceFiles;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream FileByteStream;
    }

    /// <summary>
    /// Reply for DownloadMultipleVoiceFilesUID. Although the request sent only UIDs, the reply also
    /// returns Ports and UtcEndTimes, which the client passes out as extra out parameters.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="ZippedFileInfoUID", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ZippedFileInfoUID
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrorCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorMessage;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileName;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] Ports;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Sucess;

        /// <summary>
        /// UIDs replaces the caller's ref array in DownloadMultipleVoiceFilesUID, in the same way
        /// as Ports and UtcEndTimes in the port-based call.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] UIDs;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] UIDsNotDownloaded;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public System.DateTime[] UtcEndTimes;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] VoiceFiles;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream FileByteStream;
    }

    /// <summary>
    /// Reply for BatchDownload and BatchDownloadUID. It carries no stream. Its fields are named
    /// ErrCode and ErrDescription, not ErrorCode and ErrorMessage, and the client maps them to
    /// ErrDescription and its int result. ZipFileName is the handle that the later batch queries
    /// need.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="BatchDownloadResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class BatchDownloadResponse
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrDescription;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ZipFileName;
    }

    /// <summary>
    /// Its single header is the ZipFileName returned by a batch start. BatchCancel,
    /// BatchGetProgress and BatchGetZipFile all send this same contract.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="BatchDownloadQuery", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class BatchDownloadQuery
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ZipFileName;
    }

    /// <summary>
    /// Reply for BatchCancel: status only, with no file and no counts.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class DownloadResponse
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrDescription;
    }

    /// <summary>
    /// Reply for BatchGetProgress. The two counts are returned as raw numbers, and the client
    /// computes no ratio from them.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="BatchGetProgressResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class BatchGetProgressResponse
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrDescription;

        /// <summary>
        /// A caller that wants a fraction divides these counts itself, for example 3 processed of
        /// 10 total gives 0.3. It has to handle a TotalFileCount of 0 before dividing.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ProcessedFileCount;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int TotalFileCount;
    }

    /// <summary>
    /// Final reply of a batch, fetched by ZipFileName. A batch can be started by ports or by UIDs,
    /// so the reply has not-downloaded lists for both. Unlike the batch start and progress replies,
    /// it uses ErrorCode and ErrorMessage.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="BatchZippedFileInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class BatchZippedFileInfo
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int ErrorCode;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorMessage;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileName;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] PortsNotDownloaded;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool Sucess;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] UIDsNotDownloaded;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public System.DateTime[] UtcEndTimesNotDownloaded;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] VoiceFiles;

        /// <summary>
        /// The body stream of the finished zip. As with the other replies, the client passes it out
        /// to the caller, who reads and closes it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream FileByteStream;
    }

    /// <summary>
    /// A call filter of DownloadVoiceFile; the callers send none.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TelStrat.DownloadService")]
    public class FilterKeys
    {
    }
}
