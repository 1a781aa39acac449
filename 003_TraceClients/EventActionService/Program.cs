/*
 * Runs the system events queue processor in a loop. Each pass processes the queue, logs any error
 * from it and updates the service heartbeat, then waits up to POLLING_SECONDS on the stop token.
 * Ctrl+C cancels the token, which ends the wait at once and also reaches a ProcessMessageQueue
 * call that is running.
 */
using System;
using System.Threading;
using LandaRen.Core;
using LandaRen.Core.Services;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Events
{
    /// <summary>
    /// Console start of the event action service: drains the system events queue every few seconds
    /// until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private const int POLLING_SECONDS = 5;

        private static int Main()
        {
            var stop = new CancellationTokenSource();
            // Setting e.Cancel keeps the process alive, so the loop can end on its own and log the
            // stop.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };

            try
            {
                var connectionString = GlobalVar.AppSettings.ConnectionString;
                var heartbeat = new ServiceMonitor(ApplicationConfigTypes.EventActionService, Environment.MachineName, connectionString);
                var processor = new SystemEventsQueueProcessor(connectionString);

                do
                {
                    // An error in one pass is logged and the loop goes on. Only failures outside
                    // the loop, such as during setup, end with exit code 1.
                    try
                    {
                        processor.ProcessMessageQueue(stop.Token);
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(ApplicationEnum.EventActionService, "Program.Main", "Error processing the system events queue.", ex);
                    }

                    // The heartbeat is updated after every pass, whether or not it failed.
                    heartbeat.UpdateHeartbeat(false);
                }
                while (!stop.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(POLLING_SECONDS)));

                Log.LogDetail(ApplicationEnum.EventActionService, "Program.Main", "The event action service was stopped.");
                return 0;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.EventActionService, "Program.Main", "The event action service stopped on an error.", ex);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
