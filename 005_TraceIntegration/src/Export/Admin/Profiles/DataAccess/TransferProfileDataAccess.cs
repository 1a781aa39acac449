/*
 * Reads and writes transfer profiles through SQL Server stored procedures called with Dapper,
 * opening a separate connection for each call. Team lookups check whether a team has a profile or
 * an active one, or fetch that profile. Lists come from TransferProfiles_Retrieve, called with or
 * without an id, or from TransferProfiles_RetrieveEx for the admin view. Profiles are created with
 * a new id or one supplied by the caller, and are updated by id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferProfileDataAccess
    {
        public TransferProfileDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Reads a count from the procedure's single row, and any value above zero counts as true,
        /// so 0 gives false and 3 gives true. Single throws unless exactly one row comes back.
        /// </summary>
        public bool TeamHasActiveProfile(string teamId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<int>(@"TransferProfiles_TeamHasActiveProfile",
                    new
                    {
                        teamId
                    },
                    commandType: CommandType.StoredProcedure).Single() > 0;
            }
        }

        /// <summary>
        /// Applies the same counting rule as TeamHasActiveProfile, but through
        /// TransferProfiles_ExistsForTeam.
        /// </summary>
        public bool ProfileExistsForTeam(string teamId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<int>(@"TransferProfiles_ExistsForTeam",
                    new
                    {
                        teamId
                    },
                    commandType: CommandType.StoredProcedure).Single() > 0;
            }
        }

        /// <summary>
        /// Returns null when no row comes back. SingleOrDefault throws if the procedure returns two
        /// or more rows for the team.
        /// </summary>
        public TransferProfileItem GetProfileForTeam(string teamId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileItem>(@"TransferProfiles_RetrieveForTeam",
                    new
                    {
                        teamId
                    },
                    commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// Calls TransferProfiles_Retrieve with no parameters; GetProfile calls the same procedure
        /// with an id.
        /// </summary>
        public List<TransferProfileItem> GetProfiles()
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileItem>(@"TransferProfiles_Retrieve",
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Returns the rows the shared procedure yields for the id as a list. Zero rows give an
        /// empty list rather than null.
        /// </summary>
        public List<TransferProfileItem> GetProfile(Guid transferProfileId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileItem>(@"TransferProfiles_Retrieve",
                    new
                    {
                        transferProfileId
                    },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Uses TransferProfiles_RetrieveEx, a separate procedure from GetProfiles. HospitalName is
        /// filled only when a returned column matches it.
        /// </summary>
        public List<TransferProfileItem> GetProfilesAdmin()
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileItem>(@"TransferProfiles_RetrieveEx",
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Generates the profile id itself and does not return it, so the new profile can only be
        /// found again through a later read such as GetProfiles.
        /// </summary>
        public void CreateProfile(string transferProfileName, bool isEnabled)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfiles_Create",
                    new
                    {
                        transferProfileId = Guid.NewGuid(),
                        transferProfileName,
                        isEnabled,
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// In this overload the caller supplies the id, so it can be used at once for settings or
        /// teams without reading it back. The id goes to the procedure as given.
        /// </summary>
        public void CreateProfile(Guid transferProfileId, string transferProfileName, bool isEnabled)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfiles_Create",
                    new
                    {
                        transferProfileId,
                        transferProfileName,
                        isEnabled,
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        public void UpdateProfile(Guid transferProfileId, string transferProfileName, bool isEnabled)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfiles_Update",
                    new
                    {
                        transferProfileId,
                        transferProfileName,
                        isEnabled,
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
