/*
 * Downloads one Engage recording from a WCF download service and saves it as a temp file.
 * GetDownloadClient builds an unsecured WSHttpBinding channel to the configured URL.
 * DownloadRecordingFile requests the call as MP3 by uid, port and end time, then copies the
 * returned stream to disk. Each failure is logged and returned as an empty string, which the job
 * pipeline treats as a failed download.
 */
using System;
using System.IO;
using System.ServiceModel;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Integration.EngageDownloadService;

namespace Trace.Integration.Audio.Interfaces.Engage
{
    public class EngageApi
    {
        public string DownloadRecordingFile(EngageAudioRecord engageRecord, string engageUrl)
        {
            try
            {
                var downloadClient = GetDownloadClient(engageUrl);
                // A null client means the channel could not be built; the error has already been
                // logged.
                if (downloadClient == null)
                    return string.Empty;

                // UtcEndTime gets EndTime as read from the database, without the UTC-to-local
                // conversion the job's end properties apply.
                var downloadRequest = new DownloadRequest
                {
                    Location = SearchLocation.Cache,
                    FileFormat = VoiceFileFormat.Mp3Format,
                    GSMEncoding = false,
                    AGC = true,
                    BeepToneFilter = false,
                    BypassDecoding = false,
                    UID = engageRecord.uid,
                    Port = engageRecord.PORT,
                    UtcEndTime = engageRecord.EndTime
                };

                var downloadResult = downloadClient.DownloadVoiceFile(downloadRequest);
                // A false Sucess flag comes with an error code and message from the service, which
                // are logged before returning.
                if (!downloadResult.Sucess)
                {
                    Log.LogDetail(ApplicationEnum.Audio, "EngageApi.DownloadRecordingFile", $"Engage Error: {downloadResult.ErrorCode}; {downloadResult.ErrorMessage}", null, System.Diagnostics.TraceEventType.Error);
                    return string.Empty;
                }

                var stream = downloadResult.FileByteStream;
                // A new GUID name keeps each file unique in TempDownloadDirectory. Only the
                // extension comes from the service's FileName, so "call.mp3" is saved as a GUID
                // followed by ".mp3".
                var fileName = Path.Combine(GlobalVar.Settings.TempDownloadDirectory, Guid.NewGuid() + Path.GetExtension(downloadResult.FileName));

                // FileMode.CreateNew throws if the path already exists, and the catch below then
                // returns an empty string.
                using (var fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write))
                {
                    int Length = 2048;
                    Byte[] buffer = new Byte[Length];
                    // Copies in 2048-byte chunks until Read returns 0, which marks the end of the
                    // stream.
                    int bytesRead = stream.Read(buffer, 0, Length);
                    while (bytesRead > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                        bytesRead = stream.Read(buffer, 0, Length);
                    }
                    fileStream.Close();
                }

                stream.Close();
                stream.Dispose();

                return fileName;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Audio, "EngageApi.DownloadRecordingFile", "Engage Uri: " + engageUrl + "; Recording UID: " + engageRecord.uid + ";", ex);
                return string.Empty;
            }
        }

        private IDownloadService GetDownloadClient(string serviceUrl)
        {
            try
            {
                // Raises the message size limit to int.MaxValue bytes so a large recording fits in
                // one response, and allows 10 minutes each for sending and receiving.
                var binding = new WSHttpBinding(SecurityMode.None)
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0),
                };

                var endPointAddress = new EndpointAddress(serviceUrl);

                // A new factory and channel are created on every call.
                var clientChannel = new ChannelFactory<IDownloadService>(binding);
                return clientChannel.CreateChannel(endPointAddress);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Audio, "EngageApi.GetDownloadClient", "Engage Uri: " + serviceUrl + ";", ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Dapper maps by name, so these property names must match the columns and aliases selected in
    /// GetEngageRecordsToProcess; UserAgent is the DN column.
    /// </summary>
    public class EngageAudioRecord
    {
        public string UserAgent { get; set; }
        public int Dur { get; set; }
        public DateTime Time { get; set; }
        public DateTime EndTime { get; set; }
        public string uid { get; set; }
        public int CallDuration { get; set; }
        public string PORT { get; set; }
    }
}
