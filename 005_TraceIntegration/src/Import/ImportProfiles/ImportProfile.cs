/*
 * Import profile record mapped from the ImportProfiles table, with static helpers that forward to
 * ImportProfileDataAccess. A profile carries the share directory and metadata file filter, and the
 * transaction type, subtype, application code and initial status for imported documents. It also
 * carries the active and indexing flags.
 */
using System;
using System.Collections.Generic;
using Trace.Integration.Import.ImportProfiles.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportProfiles
{
    public class ImportProfile
    {
        public Guid ProfileID { get; set; }

        public string ProfileName { get; set; }

        public string ProfileDescription { get; set; }

        public ImportProfileTypes ProfileType { get; set; }

        public string ShareDirectory { get; set; }

        public string MetadataFileFilter { get; set; }

        public string TransactionType { get; set; }

        public string TransactionSubType { get; set; }

        public string TraceApplicationCode { get; set; }

        public string TransactionInitialStatus { get; set; }

        /// <summary>
        /// Sent on save only when the database schema has the matching column.
        /// </summary>
        public bool IsDocumentIndexingEnabled { get; set; }

        public bool IsActive { get; set; }

        public static ImportProfile GetProfile(Guid profileId, string connectionString)
        {
            // Returns null when no profile has this ID.
            return ImportProfileDataAccess.GetImportProfileByID(profileId, connectionString);
        }

        /// <summary>
        /// Unlike the other helpers, this is an instance method, so it is called on an existing
        /// profile object.
        /// </summary>
        public List<ImportProfile> GetAllProfiles(string connectionString)
        {
            return ImportProfileDataAccess.GetAllImportProfiles(connectionString);
        }

        public static List<ImportProfile> GetProfilesByType(ImportProfileTypes profileType, string connectionString)
        {
            return ImportProfileDataAccess.GetProfilesByType(profileType, connectionString);
        }

        public static List<ImportProfile> GetActiveProfilesByType(ImportProfileTypes profileType, string connectionString)
        {
            return ImportProfileDataAccess.GetActiveProfilesByType(profileType, connectionString);
        }

        public static void SaveImportProfile(ImportProfile importProfile, string connectionString)
        {
            ImportProfileDataAccess.SaveImportProfile(importProfile, connectionString.SanitizeConnectionString());
        }

        public static bool ImportProfileExists(Guid profileId, string connectionString)
        {
            // True only when the procedure returns a value above zero.
            return ImportProfileDataAccess.ProfileExists(profileId, connectionString.SanitizeConnectionString());
        }
    }
}
