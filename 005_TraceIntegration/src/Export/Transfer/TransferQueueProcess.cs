/*
 * Runs the export side of the transfer queue: a polling loop that, once per interval, takes each
 * enabled profile, turns its first settings row into an ExportSettings, pulls a batch of New
 * entries and hands each one to a FileExporter. Errors are caught in layers: per item, per
 * profile, per pass and around the whole loop. Most failures are therefore logged, and the next
 * item, profile or tick carries on. Queue status is changed here only when an entry fails.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.IO;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using Trace.Integration.Export.Transfer.DataAccess;
using Trace.Integration.Export.Transfer.Models;
using Trace.Integration.Export.ExportTools;
using Trace.Common.CustomFields;
using Trace.Integration.Export.Models;
using LandaRen.Core.Utilities;


namespace Trace.Integration.Export.Transfer
{
    public class TransferQueueProcess
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tick always runs a pass; it is set only after
        /// ProcessTransferQueue returns.
        /// </summary>
        DateTime _lastProcessed;

        public TransferQueueProcess(LandaRen.Core.Servers.Server currentServer)
        {
            this.CurrentServer = currentServer;
        }

        public bool TestingEnabled { get; set; }
        LandaRen.Core.Servers.Server CurrentServer { get; set; }

        /// <summary>
        /// Read from global settings on every access, and passed into each profile's ExportSettings
        /// as its temporary folder.
        /// </summary>
        string TemporaryPath
        {
            get
            {
                return GlobalVar.Settings.LocalCacheFilesDirectory;
            }
        }

        /// <summary>
        /// Blocks the calling thread until cancellation. The heartbeat is refreshed once here and
        /// then by ProcessTransferQueue for each profile and item, not on idle ticks. A throw from
        /// IsTimeToProcess, such as a failing interval setting, is logged by the inner catch. The
        /// loop then sleeps 3 seconds and tries again, and because _lastProcessed is not updated,
        /// the check is retried on every tick. Failures of the logger itself are swallowed so they
        /// cannot end the loop.
        /// </summary>
        public void StartProcess(CancellationToken cancellationToken)
        {
            try
            {
                // Processing timing
                GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        if (IsTimeToProcess())
                        {
                            ProcessTransferQueue();
                            _lastProcessed = DateTime.Now;
                        }
                    }
                    catch (Exception exc)
                    {
                        try
                        {
                            Log.LogException(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                                "TransferQueue.StartProcess",
                                "Error in processing loop, see exception",
                                exc);
                        }
                        catch { }
                    }

                    if (!cancellationToken.IsCancellationRequested)
                        Thread.Sleep(3000);
                }
            }
            catch (Exception exc)
            {
                try
                {
                    Log.LogException(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                        "TransferQueue.StartProcess",
                        "Processing loop stopped, see exception",
                        exc);
                }
                catch { }
            }
        }

        /// <summary>
        /// This uses the fill interval setting. Unlike the fill, it has no default, so an exception
        /// here reaches the catch inside the loop in StartProcess, is logged, and the loop goes on.
        /// </summary>
        private bool IsTimeToProcess()
        {
            int processingInterval = GlobalVar.Settings.TransferQueueFillProcessingIntervalInMinutes;

            // With a 6-minute setting and a pass ending at time T, the next pass starts on the
            // first 3-second tick at or after T plus 6 minutes. Zero or less runs a pass on every
            // tick.
            TimeSpan elapsedTime = DateTime.Now - _lastProcessed;
            return elapsedTime.TotalMinutes >= processingInterval;
        }

        public void ProcessTransferQueue()
        {
            try
            {
                Profile profile = new Profile(CurrentServer);
                // Only enabled profiles are exported. The list is materialized so that the
                // emptiness check and the loop use one read of the profiles.
                var transferProfiles = profile.GetProfiles().Where(e => e.IsEnabled).ToList();

                // Read once per pass and passed to each profile's query, so the batch size applies
                // per profile: with a setting of 50 and three enabled profiles, each profile asks
                // for 50 entries.
                int transferQueueBatchSize = GlobalVar.Settings.TransferProcessBatchSize;

                // An empty list is only logged; the loop below then does nothing and the pass ends
                // normally.
                if (!transferProfiles.Any())
                {
                    Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                        "TransferQueueProcess.ProcessTransferQueue", $"No profiles were found for export. No processing to do.");
                }

                foreach (var transferProfilesRow in transferProfiles)
                {
                    // Processing timing
                    GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);

                    Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                    "TransferQueueProcess.ProcessTransferQueue", $"Enabled profile found; TransferProfileID [{transferProfilesRow.TransferProfileID}]");

                    // One TransferQueue per profile is shared by the export settings, the exporter
                    // and the status updates for every item of that profile.
                    var transferQueue = new TransferQueue(CurrentServer);
                    try
                    {
                        var exportSettings = GetExportSettings(transferProfilesRow.TransferProfileID, transferQueue);

                        // A profile without settings is skipped without reading or changing any of
                        // its queue entries.
                        if (!exportSettings.AreValid)
                            continue;

                        List<TransferQueueItem> transferQueueReady = transferQueue.GetTransferQueueRecordsByStatus(TransferQueueStatus.New, transferProfilesRow.TransferProfileID, transferQueueBatchSize);
                        // One exporter is built per profile and reused for every item in its
                        // batch.
                        FileExporter exporter = new FileExporter(exportSettings);

                        foreach (TransferQueueItem item in transferQueueReady)
                        {
                            // Items run one after another. ProcessTransferQueueItem catches export
                            // errors itself, but a throw from its early status update, or from its
                            // error updates, lands in the per-profile catch below and skips the
                            // rest of that batch.
                            ProcessTransferQueueItem(item, exporter, exportSettings, transferQueue);
                            GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Covers errors in building the settings, such as an enum value that
                        // cannot be parsed or a null stylesheet name, and errors in reading the
                        // batch. The next profile still runs.
                        Log.LogException(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                            "TransferQueue.ProcessTransferQueue",
                            $"Error Processing TransferProfile: {transferProfilesRow.TransferProfileID}",
                            exc);
                    }
                }
            }
            catch (Exception exc)
            {
                try
                {
                    Log.LogException(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                        "TransferQueue.ProcessTransferQueue",
                        "High level error in processing, see exception",
                        exc);
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds the profile's export settings from the first settings row only, even when the
        /// profile has several; the fill, by contrast, walks every row. Enum fields are parsed from
        /// their string form, and a parse failure throws to the caller's per-profile catch rather
        /// than returning an invalid result.
        /// </summary>
        private ExportSettings GetExportSettings(Guid transferProfileId, TransferQueue transferQueue)
        {
            Settings setting = new Settings(CurrentServer);
            var transferProfileSettings = setting.GetProfileSettings(transferProfileId);
            if (!transferProfileSettings.Any())
            {
                Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                    "TransferQueueProcess.GetExportSettings", $"Settings could not be found for profile {transferProfileId}. Skipping this profile.");

                // Only AreValid is set, so callers must check it before reading anything else.
                return new ExportSettings { AreValid = false };
            }

            var transferProfileSettingsRow = transferProfileSettings.First();

            int? docTypeId = transferProfileSettingsRow.DocTypeFieldID;
            ProcessingModeEnum processingMode = (ProcessingModeEnum)Enum.Parse(typeof(ProcessingModeEnum), Convert.ToString(transferProfileSettingsRow.ProcessingMode));
            ExportFileTypeEnum exportFileType = (ExportFileTypeEnum)Enum.Parse(typeof(ExportFileTypeEnum), Convert.ToString(transferProfileSettingsRow.ExportFileType));
            Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                "TransferQueueProcess.GetExportSettings",
                "Profile processingMode [" + Convert.ToString(transferProfileSettingsRow.ProcessingMode) + "], Profile exportFileType [" + Convert.ToString(transferProfileSettingsRow.ExportFileType) + "], Profile docTypeID [" + docTypeId + "]");

            FieldTypeEnum? fieldType = transferProfileSettingsRow.DocTypeFieldType.HasValue ? (FieldTypeEnum?)Enum.Parse(typeof(FieldTypeEnum), Convert.ToString(transferProfileSettingsRow.DocTypeFieldType.Value)) : null;

            bool isFaxConfirmationSheetRequired = transferProfileSettingsRow.IncludeOutboundFaxConfirmation;
            bool isIncludeOutboundFaxConfirmationAndFirstPageOnly = transferProfileSettingsRow.IncludeOutboundFaxConfirmationAndFirstPageOnly;
            bool includeTagFile = transferProfileSettingsRow.IncludeTagFile;
            string outputPath = transferProfileSettingsRow.OutputDirectory;
            string selectedStyleSheetName = transferProfileSettingsRow.ConversionCSS;
            string tagNamingPattern = transferProfileSettingsRow.TagFileNamePattern;
            string imageNamingPattern = transferProfileSettingsRow.ImageFileNamePattern;

            // Path.Combine throws on a null ConversionCSS. A rooted stylesheet name replaces the
            // configured XSLT folder rather than being appended to it.
            string resultStyleSheetPath = Path.Combine(GlobalVar.Settings.TransferQueueFillXsltPath, selectedStyleSheetName);
            Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                "TransferQueueProcess.GetExportSettings",
                "Profile outputPath [" + outputPath + "], Profile selectedStyleSheetName [" + selectedStyleSheetName + "], Profile tagFileNamingPattern [" + tagNamingPattern + "], Profile imageNamingPattern [" + imageNamingPattern + "]");

            var resultsTransferMethod = (TransferMethodEnum)Change.ToInt(transferProfileSettingsRow.TransferMethod, 1);
            FtpParameters ftpParams = new FtpParameters();
            // FTP fields are copied only for the FTP method; for any other method, FtpParams is a
            // new object with no member assigned here.
            if (resultsTransferMethod == TransferMethodEnum.Ftp)
            {
                ftpParams.FtpAddress = transferProfileSettingsRow.FtpAddress;
                // Appending an empty string turns a null directory into an empty one.
                ftpParams.FtpDirectory = transferProfileSettingsRow.FtpDirectory + string.Empty;
                ftpParams.FtpUserId = transferProfileSettingsRow.FtpUserID;
                ftpParams.FtpPassword = transferProfileSettingsRow.FtpPassword;
            }

            Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                "TransferQueueProcess.GetExportSettings", $"Processing awaiting items");

            // OnIndexing and OnDemand both count as indexed mode, which makes
            // ProcessTransferQueueItem require a patient number; OnCreation does not.
            bool isIndexedMode = processingMode == ProcessingModeEnum.OnIndexing || processingMode == ProcessingModeEnum.OnDemand;

            return new ExportSettings
            {
                TransferQueue = transferQueue,
                ExportFileType = exportFileType,
                TransferMethod = resultsTransferMethod,
                IsFaxConfirmationSheetRequired = isFaxConfirmationSheetRequired,
                IsIncludeOutboundFaxConfirmationAndFirstPageOnly = isIncludeOutboundFaxConfirmationAndFirstPageOnly,
                IncludeTagFile = includeTagFile,
                CurrentServer = CurrentServer,
                FtpParams = ftpParams,
                StyleSheetFullPath = resultStyleSheetPath,
                TagFileNamingPattern = tagNamingPattern,
                ImageNamingPattern = imageNamingPattern,
                OutputFolder = outputPath,
                TemporaryFolder = TemporaryPath,
                IsIndexedMode = isIndexedMode,
                DocTypeId = docTypeId,
                FieldType = fieldType,
                AreValid = true
            };
        }

        /// <summary>
        /// Exports one queue entry and sets its status when it cannot. A missing patient number in
        /// indexed mode, or an exception, marks it Error at once. A false export result is left for
        /// retry until the entry is over six hours old. A successful export changes nothing here.
        /// </summary>
        private void ProcessTransferQueueItem(TransferQueueItem item, FileExporter exporter, ExportSettings settings, TransferQueue transferQueue)
        {
            int transferQueueId = item.TransferQueueID;
            // A null PatientNumber stays null, so the blank check below catches it.
            string patientNumberString = item.PatientNumber?.ToString();
            string trackingNumberString = Convert.ToString(item.TrackingNumber);

            if (settings.IsIndexedMode && string.IsNullOrWhiteSpace(patientNumberString))
            {
                Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                    "TransferQueueProcess.ProcessTransferQueueItem",
                    $"Patient Number was null while trying to process in OnIndexing mode for tracking number:{trackingNumberString}. Failing export. Failing TransferQueueID {item.TransferQueueID}", item.TrackingNumber, System.Diagnostics.TraceEventType.Error);
                // This update sits outside the try below, so if it throws, the exception goes to
                // ProcessTransferQueue's per-profile catch.
                transferQueue.UpdateTransferQueueEntry(TransferQueueStatus.Error, transferQueueId, DateTime.Now, null, null, "Invalid patient number selected");
                return;
            }

            var exporterData = new ExportData
            {
                TransferQueueId = transferQueueId,
                TrackingNumber = trackingNumberString,
                PatientNumber = patientNumberString,
                TranType = item.TranType
            };

            try
            {
                // On a false result this method leaves the status alone, so if the entry is still
                // New, a later pass picks it up again.
                if (!exporter.ProcessExport(exporterData))
                {
                    Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                        "TransferQueueProcess.ProcessTransferQueueItem",
                        $"Failed to export {trackingNumberString}.", Change.ToNullableInt(trackingNumberString), System.Diagnostics.TraceEventType.Warning);

                    // For example, an entry created 5 hours ago that fails is left for another
                    // try, while one created 7 hours ago is marked Error with a failure message.
                    if (item.DateCreated < DateTime.Now.AddHours(-6))
                    {
                        Log.LogDetail(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                            "TransferQueueProcess.ProcessTransferQueueItem",
                            "Setting TransferQueue status to Error.", Change.ToNullableInt(trackingNumberString), System.Diagnostics.TraceEventType.Error);

                        transferQueue.UpdateTransferQueueEntry(TransferQueueStatus.Error, transferQueueId, DateTime.Now, null, null, "Failed to export after retrying for 6 hours");
                    }
                }
            }
            catch (Exception exc)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.LandaRenSchedulerService,
                    "TransferQueue.ProcessTransferQueueItem",
                    $"Error Processing TransferQueueID:{transferQueueId}; Tracking Number: {trackingNumberString};",
                    Change.ToNullableInt(trackingNumberString),
                    exc);

                // Any exception marks the entry Error straight away, with no six-hour retry
                // window.
                transferQueue.UpdateTransferQueueEntry(TransferQueueStatus.Error, transferQueueId, DateTime.Now, null, null, "Unexpected error");
            }
        }
    }
}
