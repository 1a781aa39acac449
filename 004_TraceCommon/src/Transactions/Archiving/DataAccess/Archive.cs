/*
 * Reads and writes archive profiles and per-tracking-number archive state, with each static method
 * opening its own SqlConnection from a freshly sanitized connection string. Most calls run stored
 * procedures through Dapper. Two run inline SQL: one lists profile teams and one checks whether
 * ArchiveProfiles has a TranType column. Profile insert and update first send TranType and, on any
 * failure, retry without it. The archive data read and the status write log failures rather than
 * throw, while the other methods let exceptions reach the caller.
 */
using Dapper;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Archiving.DataAccess
{
    public static class ArchiveDataAccess
    {
        /// <summary>
        /// Dapper builds each ArchiveProfile by matching column names to property names, and the
        /// list is fully read before the connection is disposed.
        /// </summary>
        public static List<ArchiveProfile> GetAllProfiles(string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return cn.Query<ArchiveProfile>("ArchiveProfiles_GetAllProfiles",
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static List<string> GetArchiveProfileTeams(string connectionString)
        {
            // DISTINCT returns each team once; under SQL comparison rules, rows whose ProfileTeam
            // is NULL are excluded along with 'General'.
            string qry = "SELECT DISTINCT ProfileTeam FROM ArchiveProfiles WHERE ProfileTeam <> 'General'";
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return cn.Query<string>(qry, commandType: CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Same mapping as GetAllProfiles, with the procedure filtering on TeamID.
        /// </summary>
        public static List<ArchiveProfile> GetProfilesForTeam(string teamId, string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return cn.Query<ArchiveProfile>("ArchiveProfiles_GetProfilesForTeam", new
                {
                    TeamID = teamId
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// The catch is bare, so any failure of the first call triggers the second call without
        /// tranType, not only an unsupported TranType parameter. If the second call also fails, its
        /// exception reaches the caller and the first one is discarded.
        /// </summary>
        public static void InsertNewProfile(string profileTeam, string rootDirectory, int ageThreshold,
            string tranType, string updatedBy, string connectionString)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    cn.Execute("ArchiveProfiles_InsertProfile", new
                    {
                        ProfileTeam = profileTeam,
                        RootDirectory = rootDirectory,
                        AgeThreshold = ageThreshold,
                        TranType = tranType,
                        UpdatedBy = updatedBy
                    }, commandType: CommandType.StoredProcedure);
                }
            }
            catch
            {
                using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // This will get invoked during upgrades, when this stored procedure doesn't
                    // yet support the TranType parameter
                    cn.Execute("ArchiveProfiles_InsertProfile", new
                    {
                        ProfileTeam = profileTeam,
                        RootDirectory = rootDirectory,
                        AgeThreshold = ageThreshold,
                        UpdatedBy = updatedBy
                    }, commandType: CommandType.StoredProcedure);
                }
            }
        }

        /// <summary>
        /// Follows the same two-attempt pattern as InsertNewProfile; on the fallback path, tranType
        /// is not sent at all.
        /// </summary>
        public static void UpdateProflie(int profileId, string profileTeam, string rootDirectory, int ageThreshold,
            string tranType, string updatedBy, string connectionString)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    cn.Execute("ArchiveProfiles_UpdateProfile", new
                    {
                        ProfileID = profileId,
                        ProfileTeam = profileTeam,
                        RootDirectory = rootDirectory,
                        AgeThreshold = ageThreshold,
                        TranType = tranType,
                        UpdatedBy = updatedBy
                    }, commandType: CommandType.StoredProcedure);
                }
            }
            catch
            {
                using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    cn.Execute("ArchiveProfiles_UpdateProfile", new
                    {
                        ProfileID = profileId,
                        ProfileTeam = profileTeam,
                        RootDirectory = rootDirectory,
                        AgeThreshold = ageThreshold,
                        UpdatedBy = updatedBy
                    }, commandType: CommandType.StoredProcedure);
                }
            }
        }

        /// <summary>
        /// Deletes by profile id without checking first that the profile exists.
        /// </summary>
        public static void DeleteProfile(int profileId, string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                cn.Execute("ArchiveProfiles_DeleteProfile", new
                {
                    ProfileID = profileId
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Single requires exactly one row from the procedure and throws on zero or several; any
        /// count above zero means the profile exists.
        /// </summary>
        public static bool ProflieExists(int profileId, string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return cn.Query<int>("ArchiveProfiles_ProfileExists", new
                {
                    ProfileID = profileId
                }, commandType: CommandType.StoredProcedure).Single() > 0;
            }
        }

        /// <summary>
        /// Calls the ArchiveProfiles_ProfileExistsForTeam procedure with both the team and the
        /// transaction type, using the same count-above-zero rule.
        /// </summary>
        public static bool ProfileExistsForTeamAndTranType(string teamId, string tranType, string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return cn.Query<int>("ArchiveProfiles_ProfileExistsForTeam", new
                {
                    TeamId = teamId,
                    TranType = tranType
                }, commandType: CommandType.StoredProcedure).Single() > 0;
            }
        }

        /// <summary>
        /// Returns true when sys.columns lists a TranType column on the ArchiveProfiles table; the
        /// query's single 1 or 0 is read as a bool.
        /// </summary>
        public static bool IsArchiveByTranTypeSupported(string connectionString)
        {
            string qry = "\r\n                IF (EXISTS (SELECT *\r\n                 FROM sys.columns \r\n          WHERE Name = N'TranType'\r\n          AND Object_ID = Object_ID(N'ArchiveProfiles')))\r\n                    SELECT 1\r\n                ELSE\r\n\t                SELECT 0";
            using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return cn.Query<bool>(qry, commandType: CommandType.Text).Single();
            }
        }

        /// <summary>
        /// FirstOrDefault yields null when no row matches, and the catch also returns null after
        /// logging, so a null result does not tell a missing row apart from a database error.
        /// </summary>
        public static ArchiveData GetArchiveData(int trackingNumber, string connectionString)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    return cn.Query<ArchiveData>("Archive_GetArchiveData", new
                    {
                        TrackingNumber = trackingNumber
                    }, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
            }
            #region Exception Handling

            catch (Exception ex)
            {
                // The failure is logged under the DatabaseSyncAgent application with the tracking
                // number attached.
                Log.LogException(ApplicationEnum.DatabaseSyncAgent, "ArchiveDataAccess.GetArchiveData",
                    $"SQL Error getting archive data; Tracking Number: {trackingNumber}", trackingNumber, ex);
                return null;
            }

            #endregion
        }

        /// <summary>
        /// A null dateArchived is sent as a database NULL, and the status enum is passed as its int
        /// value. Errors are logged and swallowed, so the caller gets no signal that the write
        /// failed.
        /// </summary>
        public static void SetDateArchivedAndStatus(int trackingNumber, ArchiveStatuses archiveStatus,
            DateTime? dateArchived, string connectionString)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    cn.Execute("Archive_SetDateArchivedAndStatus", new
                    {
                        TrackingNumber = trackingNumber,
                        DateArchived = dateArchived,
                        ArchiveStatus = (int) archiveStatus
                    }, commandType: CommandType.StoredProcedure);
                }
            }
            #region Exception Handling

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.DatabaseSyncAgent, "ArchiveDataAccess.SetDateArchivedAndStatus",
                    $"SQL Error setting archive data; Tracking Number: {trackingNumber}", trackingNumber, ex);
            }

            #endregion
        }
    }
}
