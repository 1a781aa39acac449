/*
 * Runs the fax stored procedures and one inline query against the database whose connection string
 * is passed in, mapping parameters and rows with Dapper. Each method opens its own SqlConnection
 * in a using block and disposes it before returning, so calls share nothing but the stored
 * connection string and may run in any order. Single-value reads take the first or only row of the
 * result and throw if the procedure returns none.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Clients.Tracker.Admin.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Fax.DataAccess
{
    /// <summary>
    /// Dapper access to the fax tables in AldavoDb, opening a new connection per call.
    /// </summary>
    public class FaxDataAccess
    {
        public FaxDataAccess(string conString)
        {
            // The string is sanitized once here, and every method below builds its connection from
            // this stored value.
            ConnectionString = conString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        public void RemoveFailedFaxes(int trackingNumber, string userId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute("FailedFaxList_Delete", new { TrackingNumber = trackingNumber, UserID = userId },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public void MarkFaxAsDeleted(int trackingNumber, string userId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute("Fax_MarkAsDeleted", new { TrackingNumber = trackingNumber, UserID = userId },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public int GetFailedListCount(string userId, DateTime dateRange)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                var results = cn.Query<int>("FailedFaxList_RetrieveUserCount",
                                new { UserId = userId, DateRange = dateRange }, 
                                buffered: true, commandType: CommandType.StoredProcedure);

                // First throws InvalidOperationException if the procedure returns no rows, and any
                // extra rows are ignored.
                return results.First();
            }
        }

        public void CreateAnnotatedFax(int originalTrackingNumber, int newTrackingNumber)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute("Fax_DuplicateViaAnnotation", new { OriginalTrackingNumber = originalTrackingNumber, NewTrackingNumber = newTrackingNumber },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public bool IsCoversheetIncluded(int trackingNumber)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                var results = cn.Query<int>("Fax_IsCoversheetIncluded", new { TrackingNumber = trackingNumber },
                    buffered: true, commandType: CommandType.StoredProcedure);

                // Single needs exactly one row, so zero or several rows throw; any value above
                // zero, for example 2, gives true.
                return results.Single() > 0;
            }
        }

        public DnisFaxSetting GetDnisFaxSettingWithLineSettings(string dnis)
        {
            // A null, empty or whitespace DNIS returns null without touching the database.
            if (string.IsNullOrWhiteSpace(dnis))
            {
                return null;
            }

            const string sql = @"
	SELECT
		DNIS,
		AssignedUserID,
		AssignedTeamID,
		DTMFTimeout,
        LineSettingsString
	FROM
		DNISFaxSettings
	WHERE
		DNIS = @DNIS;
";
            using (IDbConnection cn = new SqlConnection(ConnectionString.SanitizeConnectionString()))
            {
                cn.Open();
                // No matching row gives null. Columns map by name onto DnisFaxSetting,
                // DnisFaxSettingID is not selected and stays 0, and LineSettings is decoded from
                // LineSettingsString only when first read.
                return cn.Query<DnisFaxSetting>(sql, new { DNIS = dnis }, commandType: CommandType.Text).FirstOrDefault();
            }
        }
        internal bool IsBlacklistedNumber(string faxNumber)
        {
            List<BlackListItem> blackListResults = new List<BlackListItem>();
            using (var cn = new SqlConnection(ConnectionString))
            {
                // ToList reads every row while the connection is still open, so the check below
                // runs after it has been disposed.
                blackListResults = cn.Query<BlackListItem>("FC_Blacklist_RetrieveByNumber",
                    new { fax_number = faxNumber },
                    buffered: true,
                    commandType: CommandType.StoredProcedure)
                    .ToList();
            }

            // Only rows of type NumberFax count, so no rows or rows of other types give false.
            return blackListResults.Any(b => b.BlacklistTypeID == (int)BlacklistType.NumberFax);
        }
    }
}
