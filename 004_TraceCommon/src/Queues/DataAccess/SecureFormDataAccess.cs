/*
 * Creates, looks up and time-stamps secure form records through three stored procedures. Each
 * record is keyed two ways: by its cloud ID for creation and lookup, and by its own SecureFormID
 * for setting the received date. Each instance keeps one sanitized connection string, and every
 * call opens and disposes its own connection, so instances hold no open resources between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Queues.DataAccess
{
    public class SecureFormDataAccess
    {
        private string ConnectionString { get; }

        public SecureFormDataAccess(string connectionString)
        {
            // The connection string is sanitized once here and reused by every call.
            this.ConnectionString = connectionString.SanitizeConnectionString();
        }

        public void Create(int cloudSecureFormId, string requestingUserId, DateTime dateCreated, string method)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                conn.Execute("SecureForm_Create",
                    new
                    {
                        RequestingUserID = requestingUserId,
                        CloudSecureFormID = cloudSecureFormId,
                        DateCreated = dateCreated,
                        UpdateMethod = method
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public SecureFormItem GetByCloudId(int cloudSecureFormId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                // FirstOrDefault yields null when no row has that cloud ID, and only the first row
                // when several come back.
                var item = conn.Query<SecureFormItem>("SecureForm_GetByCloudId",
                    new { CloudSecureFormID = cloudSecureFormId },
                    commandType: CommandType.StoredProcedure).FirstOrDefault();

                return item;
            }
        }

        public void SetDateReceived(int secureFormId, DateTime dateReceived)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                // This is keyed by SecureFormID rather than the cloud ID, so the caller needs the
                // SecureFormID from a SecureFormItem first.
                conn.Execute("SecureForm_SetDateReceived",
                    new { SecureFormID = secureFormId, DateReceived = dateReceived },
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
