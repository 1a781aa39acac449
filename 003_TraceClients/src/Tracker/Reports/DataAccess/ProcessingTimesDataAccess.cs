/*
 * Records and reads per-item processing timestamps, keyed by tracking number, through stored
 * procedures. The setters all call ProcessingTimes_SetItem and differ only in which named date
 * parameter they send alongside TrackingNumber and UserId. GetStatistics and GetDetails query a
 * date range for a team, switching to the ByRemoteID procedure variants when a remote id is given.
 * Every method opens and disposes its own connection from ConnectionString, so no connection state
 * is shared between calls.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    public class ProcessingTimesDataAccess
    {
        public ProcessingTimesDataAccess(string connectionString)
        {
            // Only the constructor sanitizes; a value assigned to ConnectionString later is used
            // as given.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Sends DateIndexed; SetCompleteDate, SetDeletedDate and SetReservedDate send
        /// DateCompleted, DateDeleted and DateReserved to the same procedure instead.
        /// </summary>
        public void SetIndexDate(int trackingNumber, DateTime dateIndexed, string userId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Execute("ProcessingTimes_SetItem", new { TrackingNumber = trackingNumber, DateIndexed = dateIndexed, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
        }


        /// <summary>
        /// The await sits inside the using block, so the connection is disposed only after the
        /// procedure call completes.
        /// </summary>
        public async Task SetIndexDateAsync(int trackingNumber, DateTime dateIndexed, string userId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                await conn.ExecuteAsync("ProcessingTimes_SetItem", new { TrackingNumber = trackingNumber, DateIndexed = dateIndexed, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// dateCompleted may be null, in which case Dapper sends the DateCompleted parameter as a
        /// database NULL.
        /// </summary>
        public void SetCompleteDate(int trackingNumber, DateTime? dateCompleted, string userId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Execute("ProcessingTimes_SetItem", new { TrackingNumber = trackingNumber, DateCompleted = dateCompleted, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
        }

        public async Task SetCompleteDateAsync(int trackingNumber, DateTime? dateCompleted, string userId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                await conn.ExecuteAsync("ProcessingTimes_SetItem", new { TrackingNumber = trackingNumber, DateCompleted = dateCompleted, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
        }

        public void SetDeletedDate(int trackingNumber, DateTime dateDeleted, string userId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Execute("ProcessingTimes_SetItem", new { TrackingNumber = trackingNumber, DateDeleted = dateDeleted, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
        }

        public void SetReservedDate(int trackingNumber, DateTime dateReserved, string userId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Execute("ProcessingTimes_SetItem", new { TrackingNumber = trackingNumber, DateReserved = dateReserved, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Returns only the first row of the counts result; any further rows are dropped, and an
        /// empty result makes Rows[0] throw IndexOutOfRangeException.
        /// </summary>
        public DataRow GetStatistics(DateTime startDate, DateTime endDate, string teamId, string remoteId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                var tbl = new DataTable();



                // A null or empty remoteId selects the team-wide procedure: for example remoteId
                // "" calls ProcessingTimes_GetCounts with three parameters, while any other value
                // adds RemoteID and calls ProcessingTimes_GetCountsByRemoteID.
                if (string.IsNullOrEmpty(remoteId))
                {
                    using (var dr = conn.ExecuteReader("ProcessingTimes_GetCounts", new { StartDate = startDate, EndDate = endDate, TeamID = teamId }, commandType: CommandType.StoredProcedure))
                    {
                        tbl.Load(dr);
                    }
                }
                else
                {
                    using (var dr = conn.ExecuteReader("ProcessingTimes_GetCountsByRemoteID", new { StartDate = startDate, EndDate = endDate, TeamID = teamId, RemoteID = remoteId }, commandType: CommandType.StoredProcedure))
                    {
                        tbl.Load(dr);
                    }
                }


                return tbl.Rows[0];
            }
        }

        public void DeleteTrackingNumber(int trackingNumber)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Execute("ProcessingTimes_Delete", new { TrackingNumber = trackingNumber }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Passes two tracking numbers to ProcessingTimes_CreateIndexEntryFromSource; the argument
        /// named sourceTackingNumber is sent as SourceTrackingNumber.
        /// </summary>
        public void SetIndexDateFromSource(int trackingNumber, int sourceTackingNumber)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Execute("ProcessingTimes_CreateIndexEntryFromSource", new { TrackingNumber = trackingNumber, SourceTrackingNumber = sourceTackingNumber }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Same remoteId branching as GetStatistics, but over the detail procedures, and the whole
        /// table is returned, so an empty result gives an empty table rather than an exception.
        /// </summary>
        public DataTable GetDetails(DateTime startDate, DateTime endDate, string teamId, string remoteId)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                var tbl = new DataTable();



                if (string.IsNullOrEmpty(remoteId))
                {
                    using (var dr = conn.ExecuteReader("ProcessingTimes_GetDetails", new { StartDate = startDate, EndDate = endDate, TeamID = teamId }, commandType: CommandType.StoredProcedure))
                    {
                        tbl.Load(dr);
                    }
                }
                else
                {
                    using (var dr = conn.ExecuteReader("ProcessingTimes_GetDetailsByRemoteID", new { StartDate = startDate, EndDate = endDate, TeamID = teamId, RemoteID = remoteId }, commandType: CommandType.StoredProcedure))
                    {
                        tbl.Load(dr);
                    }
                }


                // Both branches load into the same table before the connection is disposed, so the
                // caller gets fully read rows.
                return tbl;
            }
        }

    }
}
