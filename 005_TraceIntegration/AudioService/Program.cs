/*
 * Starts the audio service as a console process. It loads settings, registers a heartbeat monitor
 * and, when the service is active, starts one background loop per active audio profile that has a
 * manager and is configured. All loops share one cancellation token, which Ctrl+C signals. Main
 * then waits for the loops to end and returns 0, or 1 if anything threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LandaRen.Core;
using LandaRen.Core.Audio;
using LandaRen.Core.Services;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Audio
{
    /// <summary>
    /// Console start of the audio service: runs the poll loop of every active, configured audio
    /// interface profile until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            var stop = new CancellationTokenSource();
            // Setting e.Cancel keeps the process alive after Ctrl+C, so the loops can stop on the
            // token and Main can log the stop.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };

            try
            {
                // Settings must come first, because the heartbeat monitor and every later step
                // read GlobalVar.Settings.
                GlobalVar.Settings = new AppSettings();
                var aldavoDb = GlobalVar.Settings.CurrentServer.AldavoDb;
                GlobalVar.ServiceHeartbeat = new ServiceMonitor(ApplicationConfigTypes.TraceAudioService, Environment.MachineName, aldavoDb);

                if (!GlobalVar.Settings.IsServiceActive)
                {
                    Log.LogDetail(ApplicationEnum.Audio, "Program.Main", "The audio service is not active (IS_SERVICE_ACTIVE).");
                    return 0;
                }

                Directory.CreateDirectory(GlobalVar.Settings.TempDownloadDirectory);

                var tasks = new List<Task>();
                foreach (var profile in AudioInterfaceProfile.GetActiveProfiles(aldavoDb))
                {
                    var manager = AudioFactory.GetAudioInterfaceManager(profile.InterfaceID);
                    // An interface ID with no manager from AudioFactory is skipped without a log
                    // entry.
                    if (manager == null) continue;

                    manager.LoadInterfaceSettings(profile);
                    if (!manager.IsAudioInterfaceConfigured)
                    {
                        Log.LogDetail(ApplicationEnum.Audio, "Program.Main", $"The audio profile {profile.ProfileName} is not configured.", null, System.Diagnostics.TraceEventType.Warning);
                        continue;
                    }

                    tasks.Add(Task.Run(() => manager.StartProcess(stop.Token)));
                }

                stop.Token.WaitHandle.WaitOne();
                // An exception from any loop surfaces here as an AggregateException, only after
                // the token is signaled. The catch then logs it and returns exit code 1.
                Task.WaitAll(tasks.ToArray());
                Log.LogDetail(ApplicationEnum.Audio, "Program.Main", "The audio service was stopped.");
                return 0;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Audio, "Program.Main", "The audio service stopped on an error.", ex);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
