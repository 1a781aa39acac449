/*
 * Supplies the Engage-specific parts of the polling manager. A configuration check looks at the
 * two Engage settings, and LoadAudioJobs queries unprocessed Engage records for mapped agents and
 * wraps each one in a job.
 */
using System.Collections.Generic;
using System.Linq;
using Trace.Common.Users;
using Trace.Integration.Audio.Base;
using Trace.Integration.Audio.Interfaces.Engage.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Audio;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Audio.Interfaces.Engage
{
    public class AudioInterfaceManager_Engage : AudioInterfaceManagerBase
    {
        public override AudioInterfaceTypes AudioInterfaceType => AudioInterfaceTypes.Engage;

        public override bool IsAudioInterfaceConfigured
        {
            get
            {
                // The ?. operator makes a missing setting count as unconfigured instead of
                // throwing. Both the connection string and the URL must be non-blank.
                var connectionString = AudioInterfaceSettings.FirstOrDefault(e => e.SettingName == "ENGAGE_CONNECTION_STRING")?.SettingValue;
                if (string.IsNullOrWhiteSpace(connectionString))
                    return false;

                var serviceUrl = AudioInterfaceSettings.FirstOrDefault(e => e.SettingName == "ENGAGE_URL")?.SettingValue;
                if (string.IsNullOrWhiteSpace(serviceUrl))
                    return false;

                return true;
            }
        }

        public override void LoadAudioJobs()
        {
            // A fresh list on each call discards the previous batch. An early return still leaves
            // an empty, non-null list for StartProcess to iterate.
            AudioJobs = new List<AudioInterfaceJobBase>();

            var connectionString = AudioInterfaceSettings.FirstOrDefault(e => e.SettingName == "ENGAGE_CONNECTION_STRING").SettingValue;
            // Only agents listed in the mapping table are queried; with no mappings, nothing is
            // loaded.
            var agentIdList = EngageDataAccess.GetEngageAgentIdList();
            if (agentIdList.Count == 0)
                return;

            var recordsToProcess = EngageDataAccess.GetEngageRecordsToProcess(agentIdList, connectionString);
            foreach (var audioRecord in recordsToProcess)
            {
                // Every job shares a reference to the manager's settings list.
                AudioJobs.Add(new AudioInterfaceJob_Engage
                {
                    EngageAudioData = audioRecord,
                    InterfaceSettings = AudioInterfaceSettings
                });
            }
        }
    }
}
