using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Trace.Common.Media;
using Trace.Common.Queues.Messages;
using Trace.Common.Transactions;
using Trace.Common.Transactions.Faxes;
using Trace.Integration.Import.BaseClasses;
using Trace.Integration.Import.DataAccess;
using Trace.Integration.Import.ImportFileInfoDerivations;
using Trace.Integration.Import.ImportPostProcessorDerivations;
using Trace.Integration.Import.ImportProfiles;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import
{
    /// <summary>
    /// The import service's poll loop. Every PollingInterval seconds each active profile's share is
    /// read; each file matching the profile's filter becomes a transaction holding its image, and the
    /// source is then deleted, or moved to the share's Failover folder when its import fails.
    /// </summary>
    public class ImportProcessor
    {
        public ImportProcessor(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        public Server CurrentServer { get; }

        public void StartProcess(CancellationToken cancellationToken)
        {
            Log.LogDetail(ApplicationEnum.Import, "ImportProcessor.StartProcess", "The import service was started.");

            do
            {
                try
                {
                    foreach (ImportProfileTypes profileType in Enum.GetValues(typeof(ImportProfileTypes)))
                    {
                        foreach (var profile in ImportProfile.GetActiveProfilesByType(profileType, CurrentServer.AldavoDb))
                        {
                            // Each profile runs apart: one whose share cannot be read does not stop the others.
                            try
                            {
                                ProcessProfile(profile);
                            }
                            catch (Exception ex)
                            {
                                Log.LogException(ApplicationEnum.Import, "ImportProcessor.StartProcess", $"Error polling the import profile {profile.ProfileName} ({profile.ProfileID}).", ex, TraceEventType.Error);
                            }
                        }
                    }

                    if (GlobalVar.Settings.IsGenericImportActive)
                    {
                        ProcessGenericImport();
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ApplicationEnum.Import, "ImportProcessor.StartProcess", "Error polling the import profiles.", ex, TraceEventType.Error);
                }

                GlobalVar.ServiceHeartbeat.UpdateHeartbeat(false);
            }
            while (!cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(GlobalVar.Settings.PollingInterval)));
        }

        /// <summary>
        /// Imports every file of the profile's share that matches its filter, and returns their
        /// parsed infos; an info whose import failed holds the error in LastException.
        /// </summary>
        public List<ImportFileInfo> ProcessProfile(ImportProfile profile)
        {
            var fileInfos = new List<ImportFileInfo>();
            Type parserType = null;

            foreach (var path in Directory.GetFiles(profile.ShareDirectory, profile.MetadataFileFilter))
            {
                // The parser is looked up once for the profile; each file gets its own instance.
                parserType = parserType ?? GetParserType(profile);
                if (parserType == null)
                {
                    Log.LogDetail(ApplicationEnum.Import, "ImportProcessor.ProcessProfile", $"No import parser for profile {profile.ProfileName} ({profile.ProfileID}).", null, TraceEventType.Warning);
                    break;
                }

                var fileInfo = (ImportFileInfo)Activator.CreateInstance(parserType);
                ImportFile(fileInfo, profile, path);
                fileInfos.Add(fileInfo);
            }

            return fileInfos;
        }

        /// <summary>
        /// The generic bulk import is the built-in GenericBulk profile on the share and filter of the
        /// GENERIC_IMPORT settings. Any error turns it off until an administrator turns it on again.
        /// </summary>
        private void ProcessGenericImport()
        {
            bool failed;
            try
            {
                var profile = new ImportProfile
                {
                    ProfileID = new ImportFileInfoGenericBulk().ProfileID,
                    ProfileType = ImportProfileTypes.GenericBulk,
                    ShareDirectory = GlobalVar.Settings.GenericImportShareDirectory,
                    MetadataFileFilter = GlobalVar.Settings.GenericImportFileFilter
                };
                failed = ProcessProfile(profile).Any(e => e.LastException != null);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Import, "ImportProcessor.ProcessGenericImport", "Error in the generic import.", ex, TraceEventType.Error);
                failed = true;
            }

            if (failed)
            {
                Log.LogDetail(ApplicationEnum.Import, "ImportProcessor.ProcessGenericImport", "The generic import is turned off after an error.", null, TraceEventType.Warning);
                GlobalVar.Settings.TurnOffGenericImport();
            }
        }

        private void ImportFile(ImportFileInfo fileInfo, ImportProfile profile, string path)
        {
            var imagePath = path;
            var trackingNumber = 0;
            try
            {
                if (!fileInfo.Parse(path, CurrentServer))
                {
                    throw new InvalidOperationException($"The import file {path} could not be parsed.", fileInfo.LastException);
                }

                // A metadata file names its image, which lies beside it; otherwise the file is the image.
                if (fileInfo.UsesMetadataFile)
                {
                    imagePath = Path.Combine(Path.GetDirectoryName(path), fileInfo.ImageFileName);
                }

                // The profile's transaction values win over the parser's defaults where they are set.
                if (!string.IsNullOrWhiteSpace(profile.TransactionType)) fileInfo.TransactionType = profile.TransactionType;
                if (!string.IsNullOrWhiteSpace(profile.TransactionSubType)) fileInfo.TransactionSubType = profile.TransactionSubType;
                if (!string.IsNullOrWhiteSpace(profile.TraceApplicationCode)) fileInfo.TraceApplicationCode = profile.TraceApplicationCode;
                if (!string.IsNullOrWhiteSpace(profile.TransactionInitialStatus)) fileInfo.TransactionStatus = profile.TransactionInitialStatus;

                // The image is read before a tracking number is taken, so a missing image leaves no transaction behind.
                var imageBytes = File.ReadAllBytes(imagePath);
                trackingNumber = Transaction.GetTrackingNumber(Constants.TRANSACTION_IMPORT_ACCOUNT, CurrentServer.AldavoDb);
                if (trackingNumber == -1)
                {
                    throw new InvalidOperationException("Could not get a new tracking number!");
                }

                new DocumentTransactionDataAccess(CurrentServer.AldavoDb).CreateTransaction(trackingNumber, fileInfo);

                if (new MediaManager(CurrentServer).WriteTransactionFile(imageBytes, trackingNumber, Path.GetExtension(imagePath)) == null)
                {
                    throw new InvalidOperationException($"The file of transaction {trackingNumber} could not be written.");
                }

                // The transaction holds its file now, so the source is done with: a later error must not
                // leave it in Failover, where a retry would import it a second time.
                File.Delete(path);
                File.Delete(imagePath);

                foreach (var destination in fileInfo.DestinationList.Where(d => d.DestinationType == ImportDestinationTypes.Fax && !string.IsNullOrWhiteSpace(d.Destination)))
                {
                    Fax.SubmitFax(trackingNumber, new Collection<string> { destination.Destination }, "IMPORT", fileInfo.AssignmentUserID, null, destination.Coversheet, CurrentServer.AldavoDb);
                }

                // User recipients are the transaction's user already; security groups are granted access.
                var securityGroups = fileInfo.NotificationList
                    .Where(r => r.NotificationRecipientType == ImportNotificationRecipientTypes.SecurityGroup && !string.IsNullOrWhiteSpace(r.NotificationRecipientID))
                    .Select(r => r.NotificationRecipientID).ToList();
                new Transaction(CurrentServer).AssignPermissions(trackingNumber, securityGroups);

                if (profile.IsDocumentIndexingEnabled)
                {
                    GlobalVar.RabbitMQProvider.SendMessage(JsonConvert.SerializeObject(new DocumentIndexingStartAnalysisMessage
                    {
                        TrackingNumber = trackingNumber,
                        AbortAfterTimestamp = DateTime.Now.AddSeconds(GlobalVar.Settings.AbortDocumentIndexingAfterSeconds)
                    }));
                }

                // Post-processing is the last step, so the failure path below never runs it a second time.
                PostProcess(GetPostProcessor(fileInfo), fileInfo, profile, trackingNumber, path);
                Log.LogDetail(ApplicationEnum.Import, "ImportProcessor.ImportFile", $"Imported {path} as transaction {trackingNumber}.", trackingNumber);
            }
            catch (Exception ex)
            {
                fileInfo.LastException = ex;
                Log.LogException(ApplicationEnum.Import, "ImportProcessor.ImportFile", $"Error importing {path}; what is left of it is moved to the Failover folder.", ex, TraceEventType.Error);

                // A failed transcription import closes its request as failed: the Trx post-processor reads LastException.
                if (fileInfo is ImportFileInfoTrx)
                {
                    PostProcess(new ImportPostProcessorTrx(), fileInfo, profile, trackingNumber, path);
                }

                var failoverDirectory = Path.Combine(profile.ShareDirectory, InfoFileSourceEnum.Failover.ToString());
                Directory.CreateDirectory(failoverDirectory);
                foreach (var file in new[] { path, imagePath }.Distinct().Where(File.Exists))
                {
                    File.Copy(file, Path.Combine(failoverDirectory, Path.GetFileName(file)), true);
                    File.Delete(file);
                }
            }
        }

        private void PostProcess(ImportPostProcessor postProcessor, ImportFileInfo fileInfo, ImportProfile profile, int trackingNumber, string path)
        {
            if (!postProcessor.Process(fileInfo, profile, trackingNumber, CurrentServer))
            {
                Log.LogException(ApplicationEnum.Import, "ImportProcessor.PostProcess", $"Error post processing {path}.", trackingNumber, postProcessor.LastException, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Each parser hard-codes the profile it serves: the one with the profile's ID is taken,
        /// else the built-in parser of the profile's type; a Custom profile without its own parser
        /// gets none.
        /// </summary>
        private static Type GetParserType(ImportProfile profile)
        {
            var parserType = typeof(ImportFileInfo).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ImportFileInfo)) && !t.IsAbstract)
                .FirstOrDefault(t => ((ImportFileInfo)Activator.CreateInstance(t)).ProfileID == profile.ProfileID);
            if (parserType != null)
            {
                return parserType;
            }

            switch (profile.ProfileType)
            {
                case ImportProfileTypes.Default:
                    return typeof(ImportFileInfoDefault);
                case ImportProfileTypes.Raw:
                    return typeof(ImportFileInfoRaw);
                case ImportProfileTypes.Transcription:
                    return typeof(ImportFileInfoTrx);
                case ImportProfileTypes.UserScan:
                    return typeof(ImportFileInfoScan);
                case ImportProfileTypes.GenericBulk:
                    return typeof(ImportFileInfoGenericBulk);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A post-processor named after a parser follows that parser, one named after a server follows
        /// that server; other files with patients are indexed through HL7 where the server supports
        /// it, else manually.
        /// </summary>
        private ImportPostProcessor GetPostProcessor(ImportFileInfo fileInfo)
        {
            if (fileInfo is ImportFileInfoTrx) return new ImportPostProcessorTrx();
            if (fileInfo is ImportFileInfo411) return new ImportPostProcessor411();
            if (fileInfo is ImportFileInfo467Audio) return new ImportPostProcessor467Audio();
            if (CurrentServer.ServerID == Constants.SERVER_ID_89_TENET_FENBEDEX_WELVILIA) return new ImportPostProcessor89();
            if (CurrentServer.ServerID == Constants.SERVER_ID_586_ADVENT) return new ImportPostProcessor586Sfr();
            if (fileInfo.PatientList.Any()) return CurrentServer.IsHl7Supported ? (ImportPostProcessor)new ImportPostProcessorHL7() : new ImportPostProcessorManual();
            return new ImportPostProcessorDefault();
        }
    }
}
