/*
 * Reads the phone ids linked to an active agent from a collector's Recorder database, matching the
 * user by crm_username. CallCopyInfo creates one of these per collector. This class catches
 * nothing, so SQL and timeout errors propagate to that caller's per-collector catch.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace LandaRen.Core.CallCopy.DataAccess
{
    internal class CallCopyDataAccess
    {
        /// <summary>
        /// Set once by the constructor and used for every query.
        /// </summary>
        private string CallCopyConnectionString { get; set; }

        public CallCopyDataAccess(string callCopyConnectionString)
        {
            CallCopyConnectionString = callCopyConnectionString;
        }

        public List<string> GetDeviceIdListByUserId(string userId)
        {
            // The inner join drops agents without phones, and agents whose active_agent flag is
            // not 1 are excluded.
            var sqlStatement =
                @"SELECT [phone_id] " +
                "FROM [Recorder].[dbo].[user_info] UI " +
                "INNER JOIN [Recorder].[dbo].[agent_phones] AP " +
                "ON UI.user_id = AP.agent_id " +
                "WHERE UI.crm_username = @UserID " +
                "AND UI.active_agent = 1";

            using (var conn = new SqlConnection(CallCopyConnectionString))
            {
                // The query times out after 4 seconds, so one unresponsive collector delays the
                // search only briefly.
                return conn.Query<string>(sqlStatement, new {UserID = userId}, commandTimeout: 4).ToList();
            }
        }
    }
}
