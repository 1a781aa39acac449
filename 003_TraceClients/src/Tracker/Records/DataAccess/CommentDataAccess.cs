/*
 * Calls the VCNotes_Retrieve, VCNotes_Create and VCNotes_MarkDeleted stored procedures through
 * Dapper, each method opening and disposing its own connection built from the string fixed at
 * construction. No state but that string is shared, so calls need no order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Trace.Clients.Tracker.Records.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Records.DataAccess
{
    public class CommentDataAccess
    {
        public CommentDataAccess(string conStr)
        {
            ConnectionString = conStr.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        public List<CommentItem> GetComments(int trackingNumber, int? patientId)
        {
            using var conn = new SqlConnection(ConnectionString);
            // Dapper binds each anonymous property as a same-named procedure parameter, so
            // renaming trackingNumber or patientId breaks the call; a null patientId is sent as a
            // database null.
            return conn.Query<CommentItem>("VCNotes_Retrieve", new { trackingNumber, patientId }, commandType: CommandType.StoredProcedure).ToList();
        }

        public void MarkAsDeleted(int noteId, string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            conn.Execute("VCNotes_MarkDeleted", new { noteId, userId }, commandType: CommandType.StoredProcedure);
        }

        public void AddComment(int trackingNumber, int patientNumber, string noteType, string note, string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            conn.Execute("VCNotes_Create", new { trackingNumber, patientNumber, noteType, note, userId }, commandType: CommandType.StoredProcedure);
        }

        public async Task AddCommentAsync(int trackingNumber, int patientNumber, string noteType, string note, string userId)
        {
            using var conn = new SqlConnection(ConnectionString);
            // Awaiting inside the using scope keeps the connection open until the procedure
            // finishes; returning the task unawaited would dispose it mid-call.
            await conn.ExecuteAsync("VCNotes_Create", new { trackingNumber, patientNumber, noteType, note, userId }, commandType: CommandType.StoredProcedure);
        }
    }
}
