/*
 * Defines the per-record import pipeline that every audio interface job runs. Process stores the
 * settings, lets the subclass apply overrides and map the agent to a Trace user, fills in the home
 * team, and downloads the recording. It then assigns a tracking number, writes the transaction,
 * call-queue and permission rows, and stores the audio under that number. Subclasses supply the
 * record data through the abstract properties and own the source-side steps of downloading and
 * closing. Each handled failure ends with CloseAudioRecordSource(false, reason), and a completed
 * run ends with CloseAudioRecordSource(true, "SUCCESS").
 */
using System;
using System.Collections.Generic;
using System.IO;
using LandaRen.Core;
using LandaRen.Core.Audio;
using LandaRen.Core.Utilities;
using Trace.Integration.Audio.DataAccess;

namespace Trace.Integration.Audio.Base
{
    public abstract class AudioInterfaceJobBase
    {
        #region Abstracts

        public abstract void SetInterfaceOverrides();
        public abstract bool ResolveTraceUser();
        public abstract string DownloadAudioFile();
        public abstract void CloseAudioRecordSource(bool isSuccess, string statusDescription);

        public abstract bool IsRecording { get; }

        public abstract string RecordingPath { get; }

        public abstract string RecordingError { get; }

        public abstract DateTime RecordingStart { get; }

        public abstract DateTime RecordingEnd { get; }

        public abstract int RecordingDuration { get; }

        public abstract DateTime CallStart { get; }

        public abstract DateTime CallEnd { get; }

        public abstract int CallDuration { get; }

        public abstract string DeviceID { get; }

        public abstract string DeviceAlias { get; }

        public abstract string RecordID { get; }

        public abstract string AgentID { get; }
        #endregion

        #region Properties

        /// <summary>
        /// Set by Process before any abstract step runs, so subclasses can read it from
        /// SetInterfaceOverrides onward.
        /// </summary>
        public List<AudioInterfaceSetting> InterfaceSettings { get; set; }
        /// <summary>
        /// Zero means no number has been assigned yet.
        /// </summary>
        public int TrackingNumber { get; set; }
        private string transactionType;
        /// <summary>
        /// Null, empty or whitespace values fall back to "CCM", so setting "  " reads back as
        /// "CCM". TransactionSubType, Status and Complete follow the same pattern with their own
        /// defaults.
        /// </summary>
        public string TransactionType
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(transactionType))
                    return transactionType;

                return "CCM";
            }
            set
            {
                transactionType = value;
            }
        }
        private string transactionSubType;
        public string TransactionSubType
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(transactionSubType))
                    return transactionSubType;

                return "IMP";
            }
            set
            {
                transactionSubType = value;
            }
        }
        private string status;
        public string Status
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(status))
                    return status;

                return "Complete";
            }
            set
            {
                status = value;
            }
        }
        private string complete;
        public string Complete
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(complete))
                    return complete;

                return "Y";
            }
            set
            {
                complete = value;
            }
        }
        /// <summary>
        /// Filled by the subclass's ResolveTraceUser. Process uses it for the home-team lookup, and
        /// AudioDataAccess writes it as the transaction's user.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// A value already set by a subclass is kept; Process only looks up the user's home team
        /// when this is blank.
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// Overwritten in Process from the current server settings just before the database writes.
        /// </summary>
        public int ServerId { get; set; }
        /// <summary>
        /// Constant application code passed to tracking-number assignment, the transaction insert
        /// and the permission assignment.
        /// </summary>
        public string TWSGApp
        {
            get
            {
                return "DX";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// To process the each audio job record
        /// </summary>
        /// <param name="interfaceSettings"></param>
        public void Process(List<AudioInterfaceSetting> interfaceSettings)
        {
            InterfaceSettings = interfaceSettings;

            //Set any interface specific abstract overrides
            SetInterfaceOverrides();

            //Lookup current user information.
            if (!ResolveTraceUser())
            {
                // A failed mapping stops the job before any download or database write, and the
                // source record is closed as failed.
                Log.LogDetail(ApplicationEnum.Audio, "AudioInterfaceJobBase.Process", $"Could not find Trace user mapping for {AgentID}.", null, System.Diagnostics.TraceEventType.Warning);
                CloseAudioRecordSource(false, "No user mapping");
                return;
            }

            //Retrieve users home team.
            if (string.IsNullOrWhiteSpace(TeamId))
                TeamId = Common.Setup.Team.GetHomeTeamIDForUser(UserId, GlobalVar.Settings.CurrentServer.AldavoDb);

            //Download the recording file now so we can put it where it belongs once the tracking number has been assigned
            var downloadedAudioFile = DownloadAudioFile();
            // Subclasses signal a failed download with a path that does not exist. An empty string
            // also fails File.Exists, so that case lands here too.
            if (!File.Exists(downloadedAudioFile))
            {
                Log.LogDetail(ApplicationEnum.Audio, "AudioInterfaceJobBase.Process", $"Failed to download audio file for {RecordID}.", null, System.Diagnostics.TraceEventType.Warning);
                CloseAudioRecordSource(false, "File download failed");
                return;
            }

            try
            {
                //TrackingNumbers will be generated here.
                ServerId = GlobalVar.Settings.CurrentServer.ServerID;

                // A number already set, for example in SetInterfaceOverrides, is kept; a new one
                // is requested only while it is still 0.
                if (TrackingNumber == 0)
                    AssignTrackingNumber();
                
                //Create aldavo entries for the current transaction.
                AudioDataAccess.CreateAldavoTransaction(this);
                // All three calls key their rows by the tracking number, so it must be assigned
                // first. Each opens its own connection, so they share no database transaction.
                AudioDataAccess.CreateAudioRecords(this);
                AudioDataAccess.AssignPermissions(TrackingNumber, TeamId, TWSGApp);

                //Move the audio file into the transaction folder
                MoveAudioFileToTransactionLocation(downloadedAudioFile);
            }
            catch (Exception ex)
            {
                // Any exception from the tracking number, database or file steps is logged and
                // reported as a generic failure; rows written before the exception are not removed
                // here.
                Log.LogException(ApplicationEnum.Audio, "AudioInterfaceJobBase.Process", $"Error processing", ex);
                CloseAudioRecordSource(false, "Unexpected error");
                return;
            }

            // Reached only after the database writes and the file copy have all completed without
            // an exception.
            CloseAudioRecordSource(true, "SUCCESS");
        }

        /// <summary>
        /// To assign a tracking number for the current audio job
        /// </summary>
        private void AssignTrackingNumber()
        {
            // A new Transaction object is built for each assignment and asked for the next number
            // for this job's TWSGApp value.
            var trans = new Common.Transactions.Transaction(GlobalVar.Settings.CurrentServer);
            TrackingNumber = trans.GetTrackingNumber(TWSGApp);
        }

        private void MoveAudioFileToTransactionLocation(string downloadedAudioFile)
        {
            // Path.GetExtension keeps the leading dot, so "x.mp3" gives ".mp3". The whole file is
            // read into memory and written under the tracking number with that extension.
            var extension = Path.GetExtension(downloadedAudioFile);
            var audioFileData = File.ReadAllBytes(downloadedAudioFile);

            var mediaManager = new Common.Media.MediaManager(GlobalVar.Settings.CurrentServer);
            mediaManager.WriteTransactionFile(audioFileData, TrackingNumber, extension);
        }

        #endregion
    }
}
