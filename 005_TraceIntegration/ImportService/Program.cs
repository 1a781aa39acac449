/*
 * Starts the import service as a console process. When IS_SERVICE_ACTIVE is set, it runs
 * ImportProcessor's poll loop on the main thread until Ctrl+C cancels its token.
 */
using System;
using System.Threading;
using LandaRen.Core;
using LandaRen.Core.Services;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import
{
    /// <summary>
    /// Console start of the import service: runs the import poll loop until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            var stop = new CancellationTokenSource();
            // Setting e.Cancel keeps the process running, so the loop can end on the token.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };

            try
            {
                GlobalVar.Settings = new AppSettings();
                GlobalVar.ServiceHeartbeat = new ServiceMonitor(ApplicationConfigTypes.ImportService, Environment.MachineName, GlobalVar.Settings.CurrentServer.AldavoDb);

                if (!GlobalVar.Settings.IsServiceActive)
                {
                    Log.LogDetail(ApplicationEnum.Import, "Program.Main", "The import service is not active (IS_SERVICE_ACTIVE).");
                    return 0;
                }

                // Blocks until cancellation. The loop checks the token only while waiting between
                // passes, so a running pass finishes before Main logs the stop.
                new ImportProcessor(GlobalVar.Settings.CurrentServer).StartProcess(stop.Token);
                Log.LogDetail(ApplicationEnum.Import, "Program.Main", "The import service was stopped.");
                return 0;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Import, "Program.Main", "The import service stopped on an error.", ex);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
