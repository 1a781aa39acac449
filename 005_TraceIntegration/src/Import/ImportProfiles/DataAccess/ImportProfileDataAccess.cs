/*
 * Data access for import profiles, using Dapper on SQL Server. Two capability checks query
 * sys.columns to see whether the ImportProfiles table has the TransactionSubType or the
 * IsDocumentIndexingEnabled column, so callers can work with older schemas. The read methods call
 * stored procedures and map the rows to ImportProfile. The save sends the indexing flag only when
 * that column exists. Every method sanitizes the connection string and opens its own connection,
 * which is disposed on return.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportProfiles.DataAccess
{
    public static class ImportProfileDataAccess
    {
        public static bool IsDynamicImportProfileSupported(string connectionString)
        {
            // The batch returns a single 1 or 0, which Dapper maps to true or false. Single throws
            // if there is no row or more than one.
            string sql = @"
                IF (EXISTS (SELECT *
                 FROM sys.columns 
          WHERE Name = N'TransactionSubType'
          AND Object_ID = Object_ID(N'ImportProfiles')))
                    SELECT 1
                ELSE
	                SELECT 0";

            // Dapper opens the closed connection itself. Buffered is true, so all rows are read
            // before the connection is disposed.
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return conn.Query<bool>(sql, null, null, true, null, CommandType.Text).Single();
            }
        }

        public static bool IsDocumentIndexingSupported(string connectionString)
        {
            string sql = @"
                IF (EXISTS (SELECT *
                 FROM sys.columns 
          WHERE Name = N'IsDocumentIndexingEnabled'
          AND Object_ID = Object_ID(N'ImportProfiles')))
                    SELECT 1
                ELSE
	                SELECT 0";

            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return conn.Query<bool>(sql, null, null, true, null, CommandType.Text).Single();
            }
        }

        public static List<ImportProfile> GetAllImportProfiles(string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Returns an empty list, not null, when no profiles exist.
                return conn.Query<ImportProfile>("ImportProfiles_GetAllProfiles", null, null, true, null, CommandType.StoredProcedure).ToList();
            }
        }

        public static List<ImportProfile> GetProfilesByType(ImportProfileTypes profileType, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The enum is passed as its integer value to match the procedure's ProfileTypeID
                // parameter.
                return conn.Query<ImportProfile>("ImportProfiles_GetProfilesByType", new { ProfileTypeID = (int)profileType }, null, true, null, CommandType.StoredProcedure).ToList();
            }
        }

        public static List<ImportProfile> GetActiveProfilesByType(ImportProfileTypes profileType, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Same as GetProfilesByType, but uses the active-only procedure.
                return conn.Query<ImportProfile>("ImportProfiles_GetActiveProfilesByType", new { ProfileTypeID = (int)profileType }, null, true, null, CommandType.StoredProcedure).ToList();
            }
        }

        public static ImportProfile GetImportProfileByID(Guid profileId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Returns null when the ID is unknown, and takes the first row if several come
                // back.
                return conn.Query<ImportProfile>("ImportProfiles_GetProfileByID", new { ProfileID = profileId }, null, true, null, CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static void SaveImportProfile(ImportProfile importProfile, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Runs the column check on its own connection before the save. The indexing flag
                // is sent only when the column exists, so the same procedure name is called with
                // either parameter set.
                if (IsDocumentIndexingSupported(connectionString))
                {
                    // Each anonymous-object member becomes a parameter named after it, for example
                    // @ProfileName. ProfileType is renamed to ProfileTypeID and sent as its
                    // integer value.
                    conn.Execute("ImportProfiles_InsertOrUpdate", new
                    {
                        importProfile.ProfileID,
                        importProfile.ProfileName,
                        importProfile.ProfileDescription,
                        importProfile.ShareDirectory,
                        importProfile.MetadataFileFilter,
                        importProfile.TransactionType,
                        importProfile.TransactionSubType,
                        importProfile.TraceApplicationCode,
                        importProfile.TransactionInitialStatus,
                        ProfileTypeID = (int)importProfile.ProfileType,
                        importProfile.IsActive,
                        importProfile.IsDocumentIndexingEnabled
                    }, null, null, CommandType.StoredProcedure);
                }
                else
                {
                    conn.Execute("ImportProfiles_InsertOrUpdate", new
                    {
                        importProfile.ProfileID,
                        importProfile.ProfileName,
                        importProfile.ProfileDescription,
                        importProfile.ShareDirectory,
                        importProfile.MetadataFileFilter,
                        importProfile.TransactionType,
                        importProfile.TransactionSubType,
                        importProfile.TraceApplicationCode,
                        importProfile.TransactionInitialStatus,
                        ProfileTypeID = (int)importProfile.ProfileType,
                        importProfile.IsActive
                    }, null, null, CommandType.StoredProcedure);
                }
            }
        }

        public static bool ProfileExists(Guid profileId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Reads one integer. No row gives 0 through SingleOrDefault, and so false; any
                // value above zero gives true. More than one row throws.
                return conn.Query<int>("ImportProfiles_ProfileExists", new { ProfileID = profileId }, null, true, null, CommandType.StoredProcedure).SingleOrDefault() > 0;
            }
        }
    }
}
