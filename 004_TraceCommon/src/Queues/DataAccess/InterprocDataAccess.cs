/*
 * Reads and closes interprocess command records through stored procedures. Each call opens its own
 * short-lived SqlConnection on the sanitized connection string. Callers read the open records for
 * a command, then pass each CmdTrackNo to CloseInterprocJob to store a status, result text and
 * closed flag.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Queues.DataAccess
{
    public static class InterprocDataAccess
    {
        public static List<InterprocDetails> GetInterprocsByCommand(string command, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The procedure name carries its database and schema, so it resolves the same
                // whatever default database the connection names. Dapper opens the closed
                // connection for this one call.
                return conn.Query<InterprocDetails>("Aldavo.dbo.Interproc_GetOpenInterprocsByCommand", new { Cmd = command }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// A blank or whitespace result gets a default. A success stores DONE with SUCCESS, and a
        /// failure stores FAIL in both fields. isClosed true writes Y and false writes N.
        /// </summary>
        public static void CloseInterprocJob(int interprocid, bool success, string connectionString, string result = "", bool isClosed = true)
        {
            var status = success ? "DONE" : "FAIL";
            var resultString = result;
            if (string.IsNullOrWhiteSpace(resultString))
            {
                resultString = success ? "SUCCESS" : "FAIL";
            }
            var isClosedChar = isClosed ? "Y" : "N";
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                conn.Execute("Interproc_UpdateResult",
                    new
                    {
                        CmdTrackNo = interprocid,
                        Result = resultString,
                        Status = status,
                        Closed = isClosedChar
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
