/*
 * Runs the polling loop that drives one audio interface. After LoadInterfaceSettings loads the
 * profile's settings, StartProcess repeatedly asks the subclass to build AudioJobs and processes
 * each job with those settings until cancellation is requested. LoadInterfaceSettings must run
 * first, because the jobs receive AudioInterfaceSettings and subclasses read it while loading
 * jobs.
 */
using System.Collections.Generic;
using LandaRen.Core.Audio;
using LandaRen.Core.Utilities;
using System.Threading;
using LandaRen.Core;

namespace Trace.Integration.Audio.Base
{
    public abstract class AudioInterfaceManagerBase
    {
        #region Properties

        public abstract AudioInterfaceTypes AudioInterfaceType { get; }
        public abstract bool IsAudioInterfaceConfigured { get;}
        public AudioInterfaceProfile AudioProfile { get; set; }
        public List<AudioInterfaceSetting> AudioInterfaceSettings { get; set; }
        /// <summary>
        /// Rebuilt by each LoadAudioJobs call and iterated right after, so a subclass must leave it
        /// non-null.
        /// </summary>
        public List<AudioInterfaceJobBase> AudioJobs { get; set; }
        public CancellationToken CancellationTrigger { get; set; }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Load the job methods
        /// </summary>
        public abstract void LoadAudioJobs();

        #endregion

        #region Public Methods

        /// <summary>
        /// Load the common interface settings.
        /// </summary>
        /// <param name="audioProfile"></param>
        public void LoadInterfaceSettings(AudioInterfaceProfile audioProfile)
        {
            AudioProfile = audioProfile;
            AudioInterfaceSettings = AudioInterfaceSetting.GetAllSettingsForAudioProfile(AudioProfile.ProfileID, GlobalVar.Settings.CurrentServer.AldavoDb);
        }

        /// <summary>
        /// Start the audio process
        /// </summary>
        /// <param name="cancellationToken"></param>
        public void StartProcess(CancellationToken cancellationToken)
        {
            CancellationTrigger = cancellationToken;
            // Counts seconds since the last load in steps of 3; the starting zero forces a load on
            // the first pass.
            var elapsedTime = 0;
            Log.LogDetail(ApplicationEnum.Audio, "AudioInterfaceManagerBase.StartProcess", $"The {AudioInterfaceType.ToString()} audio interface was started.", null, System.Diagnostics.TraceEventType.Information);

            while (!CancellationTrigger.IsCancellationRequested)
            {
                //Load records to process
                if (elapsedTime >= GlobalVar.Settings.PollingFrequency || elapsedTime == 0)
                {
                    // Example with PollingFrequency 10: a load happens at 0, then elapsedTime
                    // reads 3, 6 and 9, and the next load comes at 12. The interval therefore
                    // rounds up to the next multiple of 3, and processing time is added on top.
                    elapsedTime = 0;
                    LoadAudioJobs();
                    // The batch runs to completion even if cancellation is requested meanwhile,
                    // since the token is only checked between passes. The heartbeat is refreshed
                    // after each job.
                    foreach (var audioJob in AudioJobs)
                    {
                        audioJob.Process(AudioInterfaceSettings);
                        GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);
                    }
                }

                if (!CancellationTrigger.IsCancellationRequested)
                {
                    // Thread.Sleep does not observe the token, so stopping can lag by up to 3
                    // seconds.
                    System.Threading.Thread.Sleep(3000);
                }

                elapsedTime = elapsedTime + 3;
            }
        }

        #endregion
    }
}
