/*
 * Moves a transaction's media files between live transaction storage and an archive folder on disk
 * chosen by an archive profile, and records the resulting archive status.
 * SubmitArchiveOnDemandRequest puts a JSON ArchiveOnDemandMessage on a queue; an ArchiveJob built
 * from that queued Message deserializes it, and ProcessOnDemand resolves the profile, runs
 * ArchiveTransaction or UnarchiveTransaction, and then deletes or kills the message. Both
 * operations need JobArchiveProfile set first, because its RootDirectory is the base of every
 * archive path. Both also store the loaded ArchiveData in TransactionArchiveData, which the
 * helpers read for status writes and log text. Screen recording movies are kept in a separate
 * remote folder per server and are moved along with the archive only when a configuration setting
 * enables it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Trace.Common.Media;
using Trace.Common.Queues;
using Trace.Common.Queues.Messages;
using Trace.Common.Transactions.Archiving.DataAccess;
using Trace.Common.Transactions.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

using Newtonsoft.Json;

namespace Trace.Common.Transactions.Archiving
{


    /// <summary>
    /// Class to hold archiving information.
    /// </summary>
    public class ArchiveData
    {
        /// <summary>
        /// The tracking number of the order archived.
        /// </summary>
        public int TrackingNumber { get; set; }
        /// <summary>
        /// The team of the transaction.
        /// </summary>
        public string TransactionTeam { get; set; }
        /// <summary>
        /// The archive status.
        /// </summary>       
        public ArchiveStatuses ArchiveStatus { get; set; }
        /// <summary>
        /// The date the transaction was archived.
        /// </summary>
        public DateTime DateArchived { get; set; }


        /// <summary>
        /// Sets the Date Archived field and status for the transaction.
        /// </summary>        
        public void SetDateArchivedAndStatus(ArchiveStatuses archiveStatus, DateTime? dateArchived, string connectionString)
        {
            // Uses this object's TrackingNumber. Failures are logged and swallowed, so callers
            // such as ArchiveTransaction get no signal that the status write failed and still
            // return their own result.
            try
            {
                ArchiveDataAccess.SetDateArchivedAndStatus(TrackingNumber, archiveStatus, dateArchived, connectionString);
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveData.SetDateArchivedAndStatus", string.Format("Error setting archive date and status. Tracking Number: {0}", TrackingNumber),
                    TrackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Sets the Date Archived field and status for the transaction.
        /// </summary>        
        public static void SetDateArchivedAndStatus(int trackingNumber, ArchiveStatuses archiveStatus, DateTime? dateArchived, string connectionString)
        {
            // Counterpart for callers that hold only a tracking number. It logs and swallows
            // errors in the same way.
            try
            {
                ArchiveDataAccess.SetDateArchivedAndStatus(trackingNumber, archiveStatus, dateArchived, connectionString);
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveData.SetDateArchivedAndStatus:static", string.Format("Error setting archive date and status. Tracking Number: {0}", trackingNumber),
                    trackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
            }
        }




        /// <summary>
        /// Gets the data related to the archive status for a transaction.
        /// </summary>
        public static ArchiveData GetArchiveData(int trackingNumber, string connectionString)
        {
            try
            {
                // The connection string passes through SanitizeConnectionString here, while both
                // set methods hand theirs to the data layer as given.
                return ArchiveDataAccess.GetArchiveData(trackingNumber, connectionString.SanitizeConnectionString());
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveData.GetArchiveData", string.Format("Error getting archive data. Tracking Number: {0}", trackingNumber),
                    trackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
                // The exception is logged and null is returned instead of rethrowing, so callers
                // see a failed lookup only as a null result.
                return null;
            }
        }

        /// <summary>
        /// Determines if a transaction is archived.
        /// </summary>        
        public static bool IsTransactionArchived(int trackingNumber, string connectionString)
        {
            var archiveData = GetArchiveData(trackingNumber, connectionString);
            // GetArchiveData returns null after logging an error, which is treated as not archived.
            return archiveData != null && archiveData.ArchiveStatus == ArchiveStatuses.Archived;
        }




    }

    /// <summary>
    ///     This object intentends to abstract handling of profiles and triggering of an archive job for a specific team/transaction.
    /// </summary>
    public class ArchiveJob
    {
        /// <summary>
        /// Supplies the server handed to MediaManager and ApplicationConfig, the AldavoDb
        /// connection string used for every database and queue call, and the ServerID that names
        /// the per-server movie folder.
        /// </summary>
        private readonly LandaRen.Core.Servers.Server currentServer;
        /// <summary>
        /// Assigned only by the Message constructor. ProcessOnDemand uses its MessageId to delete
        /// or kill the message.
        /// </summary>
        private readonly Message queueMessage;
        /// <summary>
        /// The deserialized body of queueMessage, carrying the tracking number, the operation type
        /// and the hold override.
        /// </summary>
        private readonly ArchiveOnDemandMessage archiveMessage;

        /// <summary>
        /// Used when the profile is already known. queueMessage and archiveMessage stay null here,
        /// so ProcessOnDemand needs the Message constructor instead, while ArchiveTransaction and
        /// UnarchiveTransaction only need JobArchiveProfile.
        /// </summary>
        public ArchiveJob(ArchiveProfile archiveProflie, Server currentserver)
        {
            JobArchiveProfile = archiveProflie;
            currentServer = currentserver;
        }

        /// <summary>
        /// The profile is not resolved here; ProcessOnDemand looks it up when it runs. The body is
        /// deserialized at construction, so a malformed JSON body throws from the constructor
        /// itself.
        /// </summary>
        public ArchiveJob(Message message, Server currentserver)
        {
            queueMessage = message;
            archiveMessage = JsonConvert.DeserializeObject<ArchiveOnDemandMessage>(queueMessage.Body);
            currentServer = currentserver;
        }

        /// <summary>
        /// Must be non-null before ArchiveTransaction or UnarchiveTransaction runs.
        /// UnarchiveTransaction may replace it with the General profile, and that replacement lasts
        /// for the rest of the instance's life.
        /// </summary>
        public ArchiveProfile JobArchiveProfile { get; set; }
        /// <summary>
        /// Loaded from the database by ArchiveTransaction and UnarchiveTransaction. It is then used
        /// to write the new status, and CopyTransactionFilesToArchiveLocation and
        /// DeleteArchiveFiles read its TrackingNumber in their error logs.
        /// </summary>
        public ArchiveData TransactionArchiveData { get; set; }


        /// <summary>
        /// Builds and sends a message to the queue to add an on demand archive or unarchive request.
        /// </summary>
        /// <param name="trackingNumber">The tracking number.</param>
        /// <param name="archiveOperationType">Type of the archive operation (archive or unarchive).</param>
        /// <param name="overrideHold">if set to <c>true</c> [override hold] - This is to allow archiving or accessing to locations that are on hold.</param>
        /// <param name="currentserver">The currentserver.</param>
        /// <returns></returns>
        public static bool SubmitArchiveOnDemandRequest(int trackingNumber, ArchiveOnDemandTypes archiveOperationType,
            bool overrideHold, Server currentserver)
        {
            try
            {
                // Looks up the queue named archiveondemand in the server's AldavoDb database.
                var mq = MessageQueue.GetMessageQueue("archiveondemand",
                    currentserver.AldavoDb);
                var message = new ArchiveOnDemandMessage
                {
                    TrackingNumber = trackingNumber,
                    ArchiveOperationType = archiveOperationType,
                    OverrideHold = overrideHold
                };
                // The body is the JSON form of ArchiveOnDemandMessage, which the Message
                // constructor later deserializes. A true result means only that the message was
                // sent; the archive or unarchive work runs later.
                mq.SendMessage(JsonConvert.SerializeObject(message), 0, 0);
                return true;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.SubmitArchiveOnDemaneRequest",
                    $"Error processing Tracking Number: {trackingNumber}",
                    trackingNumber, ex, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Settles one dequeued request. The message is deleted when the operation returns true,
        /// and killed with a reason when the operation returns false, the type is unknown, or
        /// anything throws. For example, an Archive request whose ArchiveTransaction returns false
        /// ends in KillMessage with "Unexpected error, see logs.".
        /// </summary>
        public void ProcessOnDemand()
        {
            try
            {
                // The profile is resolved per message from the transaction's team and tran type.
                // It may come back null; the archive and unarchive methods then fail their profile
                // check, return false, and the message is killed.
                JobArchiveProfile =
                    ArchiveProfile.GetProfileForTransaction(archiveMessage.TrackingNumber, currentServer.AldavoDb);
                switch (archiveMessage.ArchiveOperationType)
                {
                    case ArchiveOnDemandTypes.Archive:

                        if (ArchiveTransaction(archiveMessage.TrackingNumber, archiveMessage.OverrideHold))
                        {
                            MessageQueue.DeleteMessage(queueMessage.MessageId, currentServer.AldavoDb);
                        }
                        else
                        {
                            MessageQueue.KillMessage(queueMessage.MessageId, "Unexpected error, see logs.", currentServer.AldavoDb);
                        }

                        break;
                    case ArchiveOnDemandTypes.Unarchive:

                        if (UnarchiveTransaction(archiveMessage.TrackingNumber))
                        {
                            MessageQueue.DeleteMessage(queueMessage.MessageId, currentServer.AldavoDb);
                        }
                        else
                        {
                            MessageQueue.KillMessage(queueMessage.MessageId, "Unexpected error, see logs.", currentServer.AldavoDb);
                        }

                        break;
                    // Any value other than Archive or Unarchive, such as a number outside the enum
                    // in the JSON, is killed with that value in the reason text rather than
                    // deleted.
                    default:
                        MessageQueue.KillMessage(queueMessage.MessageId,
                            "Invalid operation type; " + archiveMessage.ArchiveOperationType + ".", currentServer.AldavoDb);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.ProcessOnDemand",
                    $"Error processing Tracking Number: {archiveMessage.TrackingNumber}",
                    archiveMessage.TrackingNumber, ex, System.Diagnostics.TraceEventType.Error);
                MessageQueue.KillMessage(queueMessage.MessageId, "Unexpected error, see logs.", currentServer.AldavoDb);
            }
        }

        /// <summary>
        /// Archives the specified transaction.
        /// </summary>        
        public bool ArchiveTransaction(int trackingNumber, bool overrideHold)
        {
            // Declared outside the try so the catch can log the folder. It stays empty if the
            // failure happens before GetArchivePath.
            string archiveFolder = string.Empty;
            try
            {
                // The profile check must come first because GetArchivePath reads
                // JobArchiveProfile.RootDirectory.
                if (JobArchiveProfile == null)
                {
                    throw new InvalidOperationException("No archive profile found for targeted transaction: " + trackingNumber);
                }

                TransactionArchiveData = ArchiveData.GetArchiveData(trackingNumber, currentServer.AldavoDb);
                // Only Hold blocks archiving, and only when overrideHold is false. Other statuses,
                // including Archived, do not stop the archive from running again.
                if (TransactionArchiveData.ArchiveStatus == ArchiveStatuses.Hold && !overrideHold)
                {
                    throw new InvalidOperationException(string.Format("Tracking number, {0}, has been placed on hold, and cannot be archived without the overrideHold parameter.", trackingNumber));
                }

                archiveFolder = GetArchivePath(trackingNumber);

                // CreateDirectory also creates the missing thousands-bucket parent folder.
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }

                // Order matters. Files are copied first, and only after a successful copy is the
                // movie moved and the live transaction files deleted, so a failed copy leaves the
                // originals in place.
                if (CopyTransactionFilesToArchiveLocation(trackingNumber, archiveFolder))
                {
                    ArchiveScreenRecordingMovie(archiveFolder, trackingNumber);
                    DeleteTransactionFiles(trackingNumber);
                    // ArchiveScreenRecordingMovie and DeleteTransactionFiles log their own errors
                    // without throwing, so the status becomes Archived with the current time even
                    // if either of them failed.
                    TransactionArchiveData.SetDateArchivedAndStatus(ArchiveStatuses.Archived, DateTime.Now, currentServer.AldavoDb);
                    return true;
                }
                else
                {
                    // A failed copy removes whatever files reached the archive folder, then marks
                    // the transaction NoFiles with no archive date.
                    DeleteArchiveFiles(archiveFolder);
                    TransactionArchiveData.SetDateArchivedAndStatus(ArchiveStatuses.NoFiles, null, currentServer.AldavoDb);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.ArchiveTransaction", 
                    $"Error processing Tracking Number: {trackingNumber}; Archive Folder: {archiveFolder}",
                    trackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
                // The null-conditional skips the status write when TransactionArchiveData was
                // never loaded, for example when the profile check threw on a fresh job.
                TransactionArchiveData?.SetDateArchivedAndStatus(ArchiveStatuses.NoFiles, null, currentServer.AldavoDb);
                return false;
            }
        }

        /// <summary>
        /// Unarchives the specified transaction.
        /// </summary>        
        public bool UnarchiveTransaction(int trackingNumber)
        {
            string archiveFolder = string.Empty;
            string transactionFolder = string.Empty;
            try
            {
                if (JobArchiveProfile == null)
                {
                    throw new InvalidOperationException(
                        $"No archive profile found for targeted transaction: {trackingNumber}");
                }

                TransactionArchiveData = ArchiveData.GetArchiveData(trackingNumber, currentServer.AldavoDb);
                // A null lookup result returns false with no further log here, because
                // GetArchiveData has already logged any exception.
                if (TransactionArchiveData == null) return false;
                archiveFolder = GetArchivePath(trackingNumber);

                // Fallback: when the team profile's folder is missing and the team is not already
                // GENERAL (compared after upper-casing), the General profile replaces
                // JobArchiveProfile and the path is rebuilt under its root.
                if (!Directory.Exists(archiveFolder) && JobArchiveProfile.ProfileTeam.ToUpper() != "GENERAL")
                {
                    Log.LogDetail(ApplicationEnum.TraceShared, "ArchiveJob.UnarchiveTransaction",
                        $"Could not locate archived files for profile team, {JobArchiveProfile.ProfileTeam}; trying default (GENERAL) location. Tracking Number: {trackingNumber}; Archive Folder: {archiveFolder}; Transaction Folder: {transactionFolder}",
                        trackingNumber, System.Diagnostics.TraceEventType.Error);

                    JobArchiveProfile = ArchiveProfile.GetGeneralProfile(currentServer.AldavoDb);
                    archiveFolder = GetArchivePath(trackingNumber);
                }

                // Reached with either the team folder or the General folder. When no folder exists
                // there is nothing to restore, and the status is left unchanged.
                if (!Directory.Exists(archiveFolder))
                {
                    Log.LogDetail(ApplicationEnum.TraceShared, "ArchiveJob.UnarchiveTransaction",
                        $"Could not locate archived files for default (GENERAL) location. Tracking Number: {trackingNumber}; Archive Folder: {archiveFolder}; Transaction Folder: {transactionFolder}",
                        trackingNumber, System.Diagnostics.TraceEventType.Error);
                    return false;
                }

                // If copying back fails, the archive folder is left intact and the status is
                // unchanged.
                if (!CopyArchiveFilesToTransactionDirectory(archiveFolder, trackingNumber)) return false;

                // The movie is moved back before the archive files are deleted. DeleteArchiveFiles
                // removes every top-level file, including the movie, whose name is the tracking
                // number plus the movie extension.
                UnarchiveScreenRecordingMovie(archiveFolder, trackingNumber);
                DeleteArchiveFiles(archiveFolder);
                // The status goes back to NotArchived with a null archive date.
                TransactionArchiveData.SetDateArchivedAndStatus(ArchiveStatuses.NotArchived, null, currentServer.AldavoDb);
                return true;
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.UnarchiveTransaction",
                    $"Error processing Tracking Number: {trackingNumber}; Archive Folder: {archiveFolder}; Transaction Folder: {transactionFolder}",
                    trackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Copies the files of the archived transaction to the archive location.
        /// </summary>        
        private bool CopyTransactionFilesToArchiveLocation(int trackingNumber, string archiveFolder)
        {
            // IsValidPath gates the whole copy. An invalid path is logged and returns false
            // without creating a MediaManager.
            if (archiveFolder.IsValidPath())
            {
                string destinationFile = string.Empty;
                try
                {
                    var mediaManager = new MediaManager(currentServer, null);
                    // Each item's bytes are written under its FileNameWithExtension in the flat
                    // archive folder, and an existing file with that name is deleted first. With
                    // no files the loop does nothing and true is returned, so ArchiveTransaction
                    // still marks the transaction Archived.
                    foreach (MediaItem file in mediaManager.GetAllTransactionFiles(trackingNumber))
                    {
                        destinationFile = Path.Combine(archiveFolder, file.FileNameWithExtension);
                        if (File.Exists(destinationFile))
                        {
                            File.Delete(destinationFile);
                        }
                        File.WriteAllBytes(destinationFile, file.Data);
                    }

                    return true;
                }
                catch (Exception Ex)
                {
                    Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.CopyTrasactionFilesToArchiveLocation",
                        $"Error copying transaction files to archive; Tracking Number: {TransactionArchiveData.TrackingNumber}; Destination File: {destinationFile}",
                        TransactionArchiveData.TrackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
                    return false;
                }
            }
            else
            {
                Log.LogDetail(ApplicationEnum.TraceShared, "ArchiveJob.CopyTrasactionFilesToArchiveLocation",
                    "Parameter archiveFolder not a valid path: archiveFolder: '" + archiveFolder + "'",
                    null, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }


        /// <summary>
        /// Copies the archive files to the transaction directory.
        /// </summary>        
        private bool CopyArchiveFilesToTransactionDirectory(string archiveFolder, int trackingNumber)
        {
            try
            {
                 var mediaManager = new MediaManager(currentServer, null);
                // Only top-level files are read. WriteTransactionFile receives the bytes, the
                // tracking number and the extension, so the archived file name itself is not
                // passed on. If the movie is in the folder it is written too, because
                // UnarchiveTransaction moves it out only after this copy.
                foreach (string file in Directory.GetFiles(archiveFolder, "*.*", SearchOption.TopDirectoryOnly))
                {
                    var  data = File.ReadAllBytes(file);
                    // Path.GetExtension returns the extension with its leading dot, or an empty
                    // string when the file has none.
                    var extension = Path.GetExtension(file);
                    mediaManager.WriteTransactionFile(data, trackingNumber, extension);
                }

                return true;
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.CopyArchiveFilesToTransactionDirectory",
                    $"Error copying archive to TrackNoDir; Tracking Number: {trackingNumber};",
                    trackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Deletes the transaction files.
        /// </summary>        
        private void DeleteTransactionFiles(int trackingNumber)
        {
            try
            {
                // Called only after a successful copy to the archive. Errors are logged and not
                // rethrown.
                var mediaManager = new MediaManager(currentServer, null);
                mediaManager.DeleteAllTransactionFiles(trackingNumber);
            }
            catch (Exception Ex)
            {
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.DeleteTransactionFiles",
                    $"Error deleting transaction files; Tracking Number: {trackingNumber}",
                    trackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
            }
        }


        /// <summary>
        /// Deletes the archive files.
        /// </summary>       
        private void DeleteArchiveFiles(string archiveFolder)
        {
            try
            {
                // Only top-level files are removed; the folder itself and any subfolders remain.
                // Each path is checked with IsValidPath before it is deleted.
                foreach (string file in Directory.GetFiles(archiveFolder, "*.*", SearchOption.TopDirectoryOnly))
                {
                    if (file.IsValidPath())
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The log reads TransactionArchiveData.TrackingNumber, so it relies on callers
                // loading TransactionArchiveData before calling.
                Log.LogException(ApplicationEnum.TraceShared, "ArchiveJob.DeleteArchiveFiles",
                    $"Error deleting archive files; Tracking Number: {TransactionArchiveData.TrackingNumber}",
                    TransactionArchiveData.TrackingNumber, Ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Buckets transactions by thousands under the profile root: integer division drops the
        /// last three digits, then "000\" and the number are appended with a literal backslash. For
        /// example, tracking number 123456 gives 123456 / 1000 = 123, so the path is
        /// RootDirectory\123000\123456, and 999 gives RootDirectory\0000\999.
        /// </summary>
        private string GetArchivePath(long trackingNumber)
        {
            return Path.Combine(JobArchiveProfile.RootDirectory, (trackingNumber / 1000).ToString() + @"000\" + trackingNumber);
        }

        /// <summary>
        ///     Moves screen recording movie to a repository for storage
        /// </summary>
        private void ArchiveScreenRecordingMovie(string archiveFolder, int trackingNumber)
        {
            try
            {
                // Settings are read fresh on every call. The feature is off unless
                // SCREENRECORDINGMOVIE_ARCHIVE_ENABLED converts to true through ToBool; the
                // default is "false".
                var localAppConfig = new ApplicationConfig(currentServer);
                if (
                    !localAppConfig
                        .GetSettingValue(ApplicationConfigTypes.Optical, "SCREENRECORDINGMOVIE_ARCHIVE_ENABLED", "false")
                        .ToBool())
                {
                    return;
                }

                // Let's find the transaction screen recording movie if it exists
                var transactionDataAccess = new TransactionDataAccess(currentServer.AldavoDb);
                // The database flag is checked before anything on disk, so a movie file for a
                // transaction without the flag stays in remote storage.
                if (transactionDataAccess.TransactionHasMovie(trackingNumber))
                {

                    var remoteFolder = localAppConfig.GetSettingValue(ApplicationConfigTypes.Optical,
                        "SCREENRECORDINGMOVIE_REMOTESTORAGEFOLDER", "");
                    if (string.IsNullOrWhiteSpace(remoteFolder))
                    {
                        Log.LogDetail(ApplicationEnum.TRACEOperations, "ArchiveScreenRecordingMovie",
                            "Remote storage setting, SCREENRECORDINGMOVIE_REMOTESTORAGEFOLDER, is not set for the archive service.",
                            trackingNumber, System.Diagnostics.TraceEventType.Warning);
                        return;
                    }

                    // Movies are kept per server, in a subfolder of the remote root named by the
                    // server's ServerID.
                    remoteFolder = Path.Combine(remoteFolder, currentServer.ServerID.ToString());
                    if (!Directory.Exists(remoteFolder))
                    {
                        Log.LogDetail(ApplicationEnum.TRACEOperations, "ArchiveScreenRecordingMovie",
                            "Remote storage for screen recording movies was not found at: " + remoteFolder + ".",
                            trackingNumber, System.Diagnostics.TraceEventType.Warning);
                        return;
                    }


                    // Matches the tracking number with any extension and takes the first match.
                    // When nothing matches, FirstOrDefault gives null, which the next check turns
                    // into a warning and a return.
                    var sourceFile = Directory.GetFiles(remoteFolder, string.Format("{0}.*", trackingNumber)).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(sourceFile) || !File.Exists(sourceFile))
                    {
                        Log.LogDetail(ApplicationEnum.TRACEOperations, "ArchiveScreenRecordingMovie",
                            "Screen recording movie file was not found at storage location: " + sourceFile + ".",
                            trackingNumber, System.Diagnostics.TraceEventType.Warning);
                        return;
                    }

                    var destinationFile = Path.Combine(archiveFolder, Path.GetFileName(sourceFile));
                    // The file name is kept, so the archive folder receives the movie under its
                    // original name. File.Move throws when the destination already exists, and the
                    // catch logs that.
                    File.Move(sourceFile, destinationFile);
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, so ArchiveTransaction goes on to delete
                // the transaction files and set the status.
                Log.LogException(ApplicationEnum.TRACEOperations, "ArchiveScreenRecordingMovie",
                    "Processing for archive location, " + archiveFolder + ", failed with error.",
                    trackingNumber, ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        ///     Moves screen recording movie back to the local archive folder, if exists
        /// </summary>
        private void UnarchiveScreenRecordingMovie(string archiveFolder, int trackingNumber)
        {
            try
            {
                var localAppConfig = new ApplicationConfig(currentServer);
                if (
                    !localAppConfig
                        .GetSettingValue(ApplicationConfigTypes.Optical, "SCREENRECORDINGMOVIE_ARCHIVE_ENABLED", "false")
                        .ToBool())
                {
                    return;
                }

                // Here the exact name is built from the configured extension rather than found by
                // pattern. The default is "mv4", and a dot is added if missing, so tracking number
                // 123456 gives "123456.mv4". A movie archived with another extension is not found
                // by this method.
                var ext = localAppConfig.GetSettingValue(ApplicationConfigTypes.Optical, "SCREENRECORDINGMOVIE_EXTENSION", "mv4");
                if (!ext.StartsWith(".")) ext = "." + ext;

                var movieFileName = trackingNumber.ToString() + ext;
                var sourceFile = Path.Combine(archiveFolder, movieFileName);
                if (!File.Exists(sourceFile))
                {
                    Log.LogDetail(ApplicationEnum.TRACEOperations, "UnarchiveScreenRecordingMovie",
                        "Screen recording movie file was not found at archive location: " + sourceFile + ".",
                        trackingNumber, System.Diagnostics.TraceEventType.Warning);
                    return;
                }

                var remoteFolder = localAppConfig.GetSettingValue(ApplicationConfigTypes.Optical,
                    "SCREENRECORDINGMOVIE_REMOTESTORAGEFOLDER", "");
                if (string.IsNullOrWhiteSpace(remoteFolder))
                {
                    Log.LogDetail(ApplicationEnum.TRACEOperations, "UnarchiveScreenRecordingMovie",
                        "Remote storage setting, SCREENRECORDINGMOVIE_REMOTESTORAGEFOLDER, is not set for the archive service.",
                        trackingNumber, System.Diagnostics.TraceEventType.Warning);
                    return;
                }

                // The same per-server subfolder as in ArchiveScreenRecordingMovie.
                remoteFolder = Path.Combine(remoteFolder, currentServer.ServerID.ToString());
                if (!Directory.Exists(remoteFolder))
                {
                    Log.LogDetail(ApplicationEnum.TRACEOperations, "UnarchiveScreenRecordingMovie",
                        "Remote storage folder for screen recording movies was not found at: " + remoteFolder + ".",
                        trackingNumber, System.Diagnostics.TraceEventType.Warning);
                    return;
                }

                var destinationFile = Path.Combine(remoteFolder, movieFileName);

                // If this move fails, the movie stays in the archive folder, and
                // DeleteArchiveFiles in the next step of UnarchiveTransaction removes it.
                File.Move(sourceFile, destinationFile);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.TRACEOperations, "UnarchiveScreenRecordingMovie",
                    "Processing for archive location, " + archiveFolder + ", failed with error.",
                    trackingNumber, ex, System.Diagnostics.TraceEventType.Error);
            }
        }
    }

    /// <summary>
    ///     This object is intended to handle working with archive profiles.
    /// </summary>
    public class ArchiveProfile
    {
        /// <summary>
        /// ProfileID 0 is the value for a profile not yet saved. SaveProfile asks the data layer
        /// whether the ID exists to choose between update and insert.
        /// </summary>
        public ArchiveProfile()
        {
            ProfileID = 0;
        }

        public int ProfileID { get; set; }
        public string ProfileTeam { get; set; }
        public string RootDirectory { get; set; }
        public int AgeThreshold { get; set; }
        public string TranType { get; set; }
        public DateTime LastUpdated { get; set; }
        public string UpdatedBy { get; set; }

        /// <summary>
        /// Saves the profile.
        /// </summary>        
        public void SaveProfile(string updatedBy, string connectionString)
        {
            // Works as an upsert keyed by ProfileID: an existing ID is updated, and any other ID,
            // including the default 0, inserts a new row. The insert is not given ProfileID, and
            // this method does not assign one back. The updatedBy argument is what gets stored,
            // not the UpdatedBy property.
            if (ArchiveDataAccess.ProflieExists(ProfileID, connectionString))
            {
                ArchiveDataAccess.UpdateProflie(ProfileID, ProfileTeam, RootDirectory, AgeThreshold, TranType, updatedBy, connectionString);
            }
            else
            {
                ArchiveDataAccess.InsertNewProfile(ProfileTeam, RootDirectory, AgeThreshold, TranType, updatedBy, connectionString);
            }
        }

        /// <summary>
        /// Gets all profiles.
        /// </summary>        
        public static List<ArchiveProfile> GetAllProfiles(string connectionString)
        {
            return ArchiveDataAccess.GetAllProfiles(connectionString);
        }


        /// <summary>
        /// Gets the archive profile teams.
        /// </summary>        
        public static List<string> GetArchiveProfileTeams(string connectionString)
        {
            return ArchiveDataAccess.GetArchiveProfileTeams(connectionString);
        }

        /// <summary>
        /// Gets the list of profiles the team.
        /// </summary>        
        public static List<ArchiveProfile> GetProfilesForTeam(string teamId, string connectionString)
        {
            return ArchiveDataAccess.GetProfilesForTeam(teamId, connectionString);
        }

        /// <summary>
        /// Gets the general profile.
        /// </summary>        
        public static ArchiveProfile GetGeneralProfile(string connectionString)
        {
            // Uses the literal team name "General". When several rows come back the first is used;
            // an empty list gives null.
            List<ArchiveProfile> data = ArchiveDataAccess.GetProfilesForTeam("General", connectionString);
            return data.Count !=0? data.First():null;
        }

        /// <summary>
        /// Gets the profile for the team and transaction type. If there is not an exact match, the "Default" tran type is returned. Then if no "Default" tran type is found, the "General" profile is returned.
        /// </summary>        
        public static ArchiveProfile GetProfileForTransaction(int trackingNumber, string connectionString)
        {
            // Resolution order, first match wins. First the team's profile whose TranType equals
            // the transaction's tran type, ignoring case. Next the team's "Default" tran type, and
            // last the General profile, which may be null. For example, a team with profiles for
            // "Return" and "Default" gives a transaction of type "return" the "Return" profile,
            // and any other type gets "Default".
            string teamId = Transaction.GetTransactionTeam(trackingNumber, connectionString);
            string tranType = Transaction.GetTransactionTranType(trackingNumber, connectionString);
            List<ArchiveProfile> profiles = GetProfilesForTeam(teamId, connectionString);

            // If several team profiles share the tran type, FirstOrDefault takes the first in the
            // order GetProfilesForTeam returns them.
            var profile = profiles.FirstOrDefault(e => string.Equals(e.TranType, tranType, StringComparison.OrdinalIgnoreCase));
            if (profile != null)
            {
                return profile;
            }

            profile = profiles.FirstOrDefault(e => string.Equals(e.TranType, "Default", StringComparison.OrdinalIgnoreCase));
            if (profile != null)
            {
                return profile;
            }

            profile = GetGeneralProfile(connectionString);
            return profile;
        }


        /// <summary>
        /// Determines if a profile already exists.
        /// </summary>        
        public static bool ProfileExists(int profileId, string connectionString)
        {
            return ArchiveDataAccess.ProflieExists(profileId, connectionString);
        }

        /// <summary>
        /// Determines if a profile exists matching the team id and transaction type.
        /// </summary>        
        public static bool ProfileExistsForTeamAndTranType(string teamId, string tranType, string connectionString)
        {
            return ArchiveDataAccess.ProfileExistsForTeamAndTranType(teamId, tranType, connectionString);
        }
    }
}
