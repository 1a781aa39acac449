/*
 * Gives the export service one entry point to the transfer-queue table: checking whether a
 * transaction was already exported, creating entries, updating their status, reading them by
 * transaction or by status, and filling the queue in bulk for a profile. Enum arguments are cast
 * to their integer values before they reach the data layer. Each method passes its arguments
 * straight on, with no caching or retries, so exceptions from the data layer reach the caller.
 */
using System;
using System.Collections.Generic;
using Trace.Integration.Export.ExportTools;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Transfer.DataAccess;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using Trace.Integration.Export.Models;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transfer
{
    /// <summary>
    /// Thin wrapper over TransferQueueDataAccess. Each call builds a new data-access object against
    /// CurrentServer.AldavoDb, so no connection or state is kept between calls.
    /// </summary>
    public class TransferQueue
    {
        /// <summary>
        /// Keeps the server for later calls; nothing is read from it here, so a null server fails
        /// only when a method first reads its AldavoDb.
        /// </summary>
        public TransferQueue(LandaRen.Core.Servers.Server currentServer)
        {
            this.CurrentServer = currentServer;
        }

        private LandaRen.Core.Servers.Server CurrentServer { get; set; }

        public bool IsAlreadyExported(int trackingNumber, int? patientNumber)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);
            return transferQueue.IsAlreadyExported(trackingNumber, patientNumber);
        }

        public void InsertTransferQueueEntry(string submittedByUserId, int trackingNumber, int? patientNumber, Guid transferProfileId)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);

            // Every new entry starts in the New status, which is the status TransferQueueProcess
            // asks for when it pulls a batch to export.
            transferQueue.CreateTransferQueueEntry((int)TransferQueueStatus.New, submittedByUserId, trackingNumber, patientNumber, transferProfileId);
        }

        /// <summary>
        /// The status and dates are written first. The failure message goes in a separate call, and
        /// only when it has visible text, so a null, empty or blank message is left out. If
        /// SetFailureMessage throws, the status update has already been sent.
        /// </summary>
        public void UpdateTransferQueueEntry(TransferQueueStatus status, int transferQueueId, DateTime? dateFailed, DateTime? dateProcessed, int? pageCount, string failureMessage = null)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);

            transferQueue.UpdateTransferQueueEntry((int)status, transferQueueId, dateFailed, dateProcessed, pageCount);
            if (!string.IsNullOrWhiteSpace(failureMessage))
            {
                transferQueue.SetFailureMessage(transferQueueId, failureMessage);
            }
        }

        public List<TransferQueueTransactionItem> GetTransferQueueRecordsByTransaction(int trackingNumber, int? patientNumber)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);

            return transferQueue.GetTransferQueueRecordsByTransaction(trackingNumber, patientNumber);
        }

        public List<TransferQueueItem> GetTransferQueueRecordsByStatus(TransferQueueStatus status, Guid transferProfileId, int batchSize)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);

            return transferQueue.GetTransferQueueRecordsByStatus((int)status, transferProfileId, batchSize);
        }

        public void PopulateQueueOnCreate(Guid transferProfileId, DateTime searchBeginDate, string transactionTypes)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);

            // Creation mode has no patient-type choice, so a single populate call serves every
            // profile in that mode.
            transferQueue.PopulateTransferQueueOnCreate(transferProfileId, searchBeginDate, null, transactionTypes);
        }

        public void PopulateQueueOnIndex(Guid transferProfileId, DateTime searchBeginDate, PatientDetailTypes searchType, string transactionTypes)
        {
            TransferQueueDataAccess transferQueue = new TransferQueueDataAccess(CurrentServer.AldavoDb);

            // PatientDetailTypes picks the fill: UserEntered and PatientSystem each get their own
            // populate call, and any other value, including an integer cast that matches no named
            // member, falls to the all-data fill.
            switch (searchType)
            {
                case PatientDetailTypes.UserEntered:
                    transferQueue.PopulateTransferQueuePatientData(transferProfileId, searchBeginDate, null, transactionTypes);
                    break;
                case PatientDetailTypes.PatientSystem:
                    transferQueue.PopulateTransferQueueHl7Data(transferProfileId, searchBeginDate, null, transactionTypes);
                    break;
                default:
                    transferQueue.PopulateTransferQueueAllData(transferProfileId, searchBeginDate, null, transactionTypes);
                    break;
            }
        }
    }
}
