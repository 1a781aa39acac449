/*
 * Adds, reads and updates rows of a secure message queue through stored procedures. Items are
 * written with a tracking number and an optional file ID, read back as SecureSendQueueItem either
 * as the pending set or by file ID, and have their status changed by queue item ID. Each instance
 * sanitizes its connection string once. Each call opens and disposes a separate connection, so no
 * call depends on another's connection state.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Queues.DataAccess
{
    public class SecureSendDataAccess
    {
        private string ConnectionString { get; }

        public SecureSendDataAccess(string connectionString)
        {
            this.ConnectionString = connectionString.SanitizeConnectionString();
        }

        /// <summary>
        /// fileId is nullable, so a message without a file sends null for FileId. Status is stored
        /// as the caller's string with no check here.
        /// </summary>
        public void InsertQueueItem(
            int trackingNumber,
            string recipientEmail,
            string message,
            string senderName,
            string senderEmail,
            string senderUserId,
            string status,
            int? fileId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                conn.Execute("SecureMessage_Create",
                    new { TrackingNumber = trackingNumber, RecipientEmail = recipientEmail, Message = message, SenderName = senderName, SenderEmail = senderEmail, SenderUserId = senderUserId, Status = status, FileId = fileId },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public void UpdateStatus(int queueItemId, string status)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                // The row is chosen by its queue item ID, not by the tracking number used at
                // insert.
                conn.Execute("SecureMessage_UpdateStatus",
                    new { QueueItemId = queueItemId, Status = status },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public List<SecureSendQueueItem> GetPending()
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                var results = conn.Query<SecureSendQueueItem>("SecureMessage_GetPending",
                    commandType: CommandType.StoredProcedure);

                // AsList hands back the list built by Dapper's default buffered query. No rows
                // gives an empty list, not null.
                return results.AsList();
            }
        }

        public SecureSendQueueItem GetByFileId(int fileId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                var results = conn.Query<SecureSendQueueItem>("SecureMessage_GetByFileId",
                    new { FileId = fileId },
                    commandType: CommandType.StoredProcedure);

                // Null when no row has that file ID, and the first row when several do.
                return results.FirstOrDefault();
            }
        }
    }
}
