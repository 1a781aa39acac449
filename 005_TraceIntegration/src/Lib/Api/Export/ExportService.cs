/*
 * Moves transfer queue entries for one tracking and patient number pair out of the in-progress
 * state, and checks update requests before that. UpdateTranserQueueItem loads every queue record
 * for the pair from the injected TransferQueue. It filters them to those still InProgress and
 * writes the requested final state through UpdateTransferQueueEntry. ValidateUpdateInformation is
 * a separate check against a fixed status list, and UpdateTranserQueueItem does not call it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Trace.Integration.Export.Transfer;
using Trace.Integration.Export.Admin.Profiles;
using Trace.Integration.Export.Transfer.DataAccess;

namespace Trace.Integration.Lib.Api.Export
{
    public class ExportService
    {
        TransferQueue _transferQueue { get; set; }

        /// <summary>
        /// Fixed set of status codes accepted by ValidateUpdateInformation; any other integer makes
        /// it return false.
        /// </summary>
        private readonly int[] ValidStatuses = { 2, 3, 4 }; 

        public ExportService(TransferQueue transferQueue)
        {
            _transferQueue = transferQueue;
        }


        /// <summary>
        /// Returns false for non-positive numbers, for a pair with no queue records, or for a
        /// status other than Completed, Error and Rejected. For those three statuses it returns
        /// true even when no record was InProgress and nothing was written.
        /// </summary>
        public bool UpdateTranserQueueItem(int trackNo, int patientNo, int status)
        {
            if (trackNo < 1 || patientNo < 1)
                return false;

            List<TransferQueueTransactionItem> items = _transferQueue.GetTransferQueueRecordsByTransaction(trackNo, patientNo);
            if (items.Count < 1)
                return false;

            switch (status)
            {
                case (int)TransferQueueStatus.Completed:
                    // Only InProgress records change, so records already in a final state keep
                    // theirs. Completed puts the current time in the fourth argument, while Error
                    // and Rejected below put it in the third.
                    foreach (TransferQueueTransactionItem item in items.Where(i => i.Status == (int)TransferQueueStatus.InProgress))
                    {
                        _transferQueue.UpdateTransferQueueEntry(TransferQueueStatus.Completed,
                                                                      item.TransferQueueID,
                                                                      null,
                                                                      DateTime.Now,
                                                                      null);
                    }
                    return true;
                case (int)TransferQueueStatus.Error:
                    foreach (TransferQueueTransactionItem item in items.Where(i => i.Status == (int)TransferQueueStatus.InProgress))
                    {
                        _transferQueue.UpdateTransferQueueEntry(TransferQueueStatus.Error,
                                                                      item.TransferQueueID,
                                                                      DateTime.Now,
                                                                      null,
                                                                      null);
                    }
                    return true;
                case (int)TransferQueueStatus.Rejected:
                    foreach (TransferQueueTransactionItem item in items.Where(i => i.Status == (int)TransferQueueStatus.InProgress))
                    {
                        _transferQueue.UpdateTransferQueueEntry(TransferQueueStatus.Rejected,
                                                                      item.TransferQueueID,
                                                                      DateTime.Now,
                                                                      null,
                                                                      null);
                    }
                    return true;
                default:
                    return false;
            }
        }

        public bool ValidateUpdateInformation(int patientNo, int status)
        {
            if (patientNo < 1)
                return false;

            if (!ValidStatuses.Contains(status))
                return false;

            return true;
        }
    }
}
