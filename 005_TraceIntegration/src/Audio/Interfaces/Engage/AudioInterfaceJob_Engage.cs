/*
 * Adapts one row of the Engage Records table to the job pipeline. The abstract record properties
 * read from EngageAudioData, the Trace user comes from the agent mapping table, and the audio is
 * fetched through EngageApi. Closing the source writes a TRACE-SUCCESS or TRACE-FAILED status back
 * to the Engage row. The manager creates these jobs with EngageAudioData and InterfaceSettings
 * already set.
 */
using System;
using System.Linq;
using Trace.Integration.Audio.Base;
using Trace.Integration.Audio.Interfaces.Engage.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Audio.Interfaces.Engage
{
    public class AudioInterfaceJob_Engage : AudioInterfaceJobBase
    {
        internal EngageAudioRecord EngageAudioData { get; set; }

        #region Overrides

        /// <summary>
        /// Fixed at false, so CreateAudioRecords sends RecAttached as false for Engage calls.
        /// </summary>
        public override bool IsRecording => false;

        public override string RecordingPath => string.Empty;

        public override string RecordingError => string.Empty;

        /// <summary>
        /// Start times pass Time through unchanged, while the end properties treat EndTime as UTC
        /// and convert it to local time.
        /// </summary>
        public override DateTime RecordingStart => EngageAudioData.Time;

        public override DateTime RecordingEnd => DateTime.SpecifyKind(EngageAudioData.EndTime, DateTimeKind.Utc).ToLocalTime();

        public override int RecordingDuration => EngageAudioData.Dur;

        public override DateTime CallStart => EngageAudioData.Time;

        public override DateTime CallEnd => DateTime.SpecifyKind(EngageAudioData.EndTime, DateTimeKind.Utc).ToLocalTime();

        public override int CallDuration => EngageAudioData.CallDuration;

        /// <summary>
        /// The device id, alias and agent id all come from the record's DN column, which is
        /// selected as UserAgent.
        /// </summary>
        public override string DeviceID => EngageAudioData.UserAgent;

        public override string DeviceAlias => EngageAudioData.UserAgent;

        public override string RecordID => EngageAudioData.uid;

        public override string AgentID => EngageAudioData.UserAgent;

        public override void SetInterfaceOverrides()
        {
            
        }

        /// <summary>
        /// A null or blank mapping, or any exception in the lookup, returns false, and Process then
        /// closes the record as "No user mapping".
        /// </summary>
        public override bool ResolveTraceUser()
        {
            try
            {
                UserId = EngageDataAccess.GetTraceUserFromMapping(EngageAudioData.UserAgent);
                return !string.IsNullOrWhiteSpace(UserId);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Audio, "AudioInterfaceJob_Engage.ResolveTraceUser", "RecordID: " + EngageAudioData.uid, ex);
                return false;
            }
        }

        public override string DownloadAudioFile()
        {
            // Expects an ENGAGE_URL setting to exist. If none matches, FirstOrDefault yields null
            // and reading SettingValue throws NullReferenceException.
            var engageUrl = InterfaceSettings.FirstOrDefault(e => e.SettingName == "ENGAGE_URL").SettingValue;
            var engageApi = new EngageApi();
            // Returns the temp file path, or an empty string when any download step fails.
            var downloadedFile = engageApi.DownloadRecordingFile(EngageAudioData, engageUrl);

            return downloadedFile;
        }

        public override void CloseAudioRecordSource(bool isSuccess, string statusDescription)
        {
            var connectionString = InterfaceSettings.FirstOrDefault(e => e.SettingName == "ENGAGE_CONNECTION_STRING").SettingValue;
            // Filling Generic16 takes the row out of GetEngageRecordsToProcess, so a closed
            // record, whether it succeeded or failed, is not picked up again.
            EngageDataAccess.CloseEngageRecord(isSuccess ? "TRACE-SUCCESS" : "TRACE-FAILED", statusDescription, EngageAudioData.uid, connectionString);
        }

        #endregion
    }
}
