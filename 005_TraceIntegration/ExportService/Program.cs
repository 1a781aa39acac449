/*
 * Starts the export service as a console process. After settings, a heartbeat monitor and the
 * active check, it runs a queue-filling loop and a queue-processing loop side by side for the
 * current server. One token, which Ctrl+C cancels, stops both loops. Exit code 0 means a normal or
 * inactive stop; 1 means an error.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Trace.Integration.Export.Transfer;
using Trace.Integration.Export.Utilities;
using LandaRen.Core;
using LandaRen.Core.Services;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export
{
    /// <summary>
    /// Console start of the export service: fills and processes the transfer queue until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };

            try
            {
                GlobalVar.Settings = new AppSettings();
                var server = GlobalVar.Settings.CurrentServer;
                GlobalVar.ServiceHeartbeat = new ServiceMonitor(ApplicationConfigTypes.DataExportService, Environment.MachineName, server.AldavoDb);

                if (!GlobalVar.Settings.IsServiceActive)
                {
                    Log.LogDetail(ApplicationEnum.ExportService, "Program.Main", "The export service is not active (IS_SERVICE_ACTIVE).");
                    return 0;
                }

                // The folder is made before either loop starts; CreateDirectory does nothing when
                // it already exists.
                Directory.CreateDirectory(GlobalVar.Settings.LocalCacheFilesDirectory);

                var fill = Task.Run(() => new TransferQueueFill(server).StartProcess(stop.Token));
                var process = Task.Run(() => new TransferQueueProcess(server).StartProcess(stop.Token));

                stop.Token.WaitHandle.WaitOne();
                // Waits for both loops after cancellation. An exception from either loop comes
                // back as an AggregateException and leads to exit code 1.
                Task.WaitAll(fill, process);
                Log.LogDetail(ApplicationEnum.ExportService, "Program.Main", "The export service was stopped.");
                return 0;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ExportService, "Program.Main", "The export service stopped on an error.", ex);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
