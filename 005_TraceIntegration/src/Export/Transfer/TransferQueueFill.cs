/*
 * Runs a polling loop that, once per configured interval, walks every transfer profile and each of
 * its settings rows and asks the data layer to add matching transactions to the transfer queue. A
 * row's processing mode chooses between the creation fill and the indexing fill, and the indexing
 * fill is split further by the row's patient-detail type. Between passes the only changing state
 * is lastProcessed; each pass builds new Profile, Settings and TransferQueue objects.
 */
using System;
using System.Threading;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Transfer.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transfer
{
    public class TransferQueueFill
    {
        /// <summary>
        /// Interval used only when reading the configured interval throws.
        /// </summary>
        const int DEFAULT_TIMER_MINUTES = 6;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first check finds an elapsed time far above any
        /// interval and the first fill runs at once.
        /// </summary>
        DateTime lastProcessed;

        public TransferQueueFill(LandaRen.Core.Servers.Server currentServer)
        {
            this.CurrentServer = currentServer;
        }

        public LandaRen.Core.Servers.Server CurrentServer { get; set; }

        /// <summary>
        /// Blocks the calling thread until cancellation, ticking every 3 seconds and refreshing the
        /// heartbeat on each tick. Cancellation is seen only between ticks, so stopping can take up
        /// to a running fill plus the 3-second sleep. With the default 6-minute interval, a fill
        /// that ends at time T runs again on the first tick at or after T plus 6 minutes. Any
        /// exception that escapes a tick ends the loop without logging.
        /// </summary>
        public void StartProcess(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Process timing
                    GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);

                    if (IsTimeToProcess())
                    {
                        FillTransferQueueProcess();
                        // This is set after the fill returns, even when the fill hit an error,
                        // because FillTransferQueueProcess catches and logs its own exceptions.
                        // The interval is therefore measured from the end of the last fill.
                        lastProcessed = DateTime.Now;
                    }


                    if (!cancellationToken.IsCancellationRequested)
                        Thread.Sleep(3000);
                }
            }
            catch
            {
            }
        }

        private bool IsTimeToProcess()
        {
            int processingInterval;

            try
            {
                // The interval is read again on each tick, so a changed setting applies without a
                // restart. Zero or a negative value makes every 3-second tick run a fill.
                processingInterval = GlobalVar.Settings.TransferQueueFillProcessingIntervalInMinutes;
            }
            catch
            {
                processingInterval = DEFAULT_TIMER_MINUTES;
            }

            TimeSpan elapsedTime = DateTime.Now - lastProcessed;
            return elapsedTime.TotalMinutes >= processingInterval;
        }

        public void FillTransferQueueProcess()
        {
            try
            {
                int searchDaysBack = GlobalVar.Settings.TransferQueueFillDaysBackToPullRecords;
                // The search window begins the configured number of days before now.
                DateTime searchBeginDate = searchDaysBack.Days().Ago();

                Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                    "TransferQueueFill.FillTransferQueueProcess",
                    $"Filling queue searchBeginDate [{searchBeginDate}]");

                // Load Profile
                Profile profile = new Profile(CurrentServer);
                // Unlike TransferQueueProcess, this does not filter on IsEnabled, so disabled
                // profiles are still filled.
                foreach (var transferProfilesRow in profile.GetProfiles())
                {
                    Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                        "TransferQueueFill.FillTransferQueueProcess",
                        $" transferProfilesRow found transferProfilesRow.TransferProfileID [{transferProfilesRow.TransferProfileID}]");


                    Settings settings = new Settings(CurrentServer);
                    foreach (var transferProfileSettingsRow in settings.GetProfileSettings(transferProfilesRow.TransferProfileID))
                    {
                        Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                            "TransferQueueFill.FillTransferQueueProcess",
                            $"transferProfileSettingsRow found transferProfileSettingsRow.TransferProfileSettingID [{transferProfileSettingsRow.TransferProfileSettingID}]");

                        // The stored type list is round-tripped through TransactionTypes, ignoring
                        // case, so the data layer receives the enum's own text. A value that
                        // cannot be parsed throws.
                        TransactionTypes tranTypes = (TransactionTypes)Enum.Parse(typeof(TransactionTypes), transferProfileSettingsRow.IncludeTransactionTypes.ToString(), true);
                        string tranTypesSaved = tranTypes.ToString();
                        Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                            "TransferQueueFill.FillTransferQueueProcess",
                            "Processing transactionTypes [" + tranTypesSaved + "]");

                        // Modes other than OnCreation and OnIndexing, such as OnDemand, match no
                        // case and add nothing to the queue for this row.
                        switch ((ProcessingModeEnum)Enum.Parse(typeof(ProcessingModeEnum), Convert.ToString(transferProfileSettingsRow.ProcessingMode)))
                        {
                            case ProcessingModeEnum.OnCreation:
                                FillTransferQueueOnCreationMode(transferProfileSettingsRow.TransferProfileID, searchBeginDate, tranTypesSaved);
                                break;
                            case ProcessingModeEnum.OnIndexing:
                                FillTransferQueueOnIndexingMode(transferProfileSettingsRow.TransferProfileID, searchBeginDate, (PatientDetailTypes)Enum.Parse(typeof(PatientDetailTypes), Convert.ToString(transferProfileSettingsRow.IncludePatientTypes)), tranTypesSaved);
                                break;
                        }

                        // Processing timing
                        GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);
                    }
                }
            }
            catch (Exception exc)
            {
                // The catch sits outside both loops, so one bad settings row ends the whole pass,
                // and every profile after it waits for the next interval.
                Log.LogException(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                    "TransferQueue.FillTransferQueueProcess",
                    "Error processing, see exception",
                    exc);
            }
        }

        void FillTransferQueueOnCreationMode(Guid transferProfileId, DateTime searchBeginDate, string transactionTypes)
        {
            // when "onCreation" searching, there is no "IncludePatientTypes" setting
            TransferQueue tq = new TransferQueue(CurrentServer);
            tq.PopulateQueueOnCreate(transferProfileId, searchBeginDate, transactionTypes);
        }

        void FillTransferQueueOnIndexingMode(Guid transferProfileId, DateTime searchBeginDate, PatientDetailTypes searchType, string transactionTypes)
        {
            TransferQueue tq = new TransferQueue(CurrentServer);
            tq.PopulateQueueOnIndex(transferProfileId, searchBeginDate, searchType, transactionTypes);
        }
    }
}
