/*
 * Links teams to transfer profiles through SQL Server stored procedures called with Dapper,
 * opening one connection per call. GetTeams and GetTeamsEx read links through two different
 * procedures, and Create and Delete write them. IsInUseOnAnyProfile counts a team's links across
 * all profiles with inline SQL.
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
    public class TransferTeamDataAccess
    {
        public TransferTeamDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        public List<TransferProfileTeamItem> GetTeams(Guid transferProfileId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileTeamItem>(@"TransferProfileTeams_Retrieve",
                    new
                    {
                        transferProfileId
                    },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Takes the same input as GetTeams but calls TransferProfileTeams_RetrieveDescription.
        /// TeamDescription is set only if that result has a matching column.
        /// </summary>
        public List<TransferProfileTeamItem> GetTeamsEx(Guid transferProfileId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileTeamItem>(@"TransferProfileTeams_RetrieveDescription",
                    new
                    {
                        transferProfileId
                    },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public Guid Create(Guid transferProfileId, string teamId)
        {
            // The id is made before the connection opens so it can be returned once the insert
            // finishes. If Execute throws, no id is returned.
            var transferProfileTeamId = Guid.NewGuid();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfileTeams_Create",
                    new
                    {
                        transferProfileTeamId,
                        transferProfileId,
                        teamId
                    },
                    commandType: CommandType.StoredProcedure);
            }
            return transferProfileTeamId;
        }

        /// <summary>
        /// Deletes one link by its own id, which is the value Create returns, not by team or
        /// profile.
        /// </summary>
        public void Delete(Guid transferProfileTeamId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfileTeams_Delete",
                    new
                    {
                        transferProfileTeamId
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Only table-qualified inline query here; it targets the aldavo database by name
        /// regardless of the connection's default database.
        /// </summary>
        public bool IsInUseOnAnyProfile(string teamId)
        {
            const string sql = @"SELECT count(*) FROM [aldavo].[dbo].[TransferProfileTeams] WHERE TeamID = @TeamID";
            using (var connection = new SqlConnection(ConnectionString))
            {
                // Reading the count as bool turns 0 into false and any positive count, such as 2
                // for two profiles, into true. Single does not fail on row count here, because
                // count(*) returns exactly one row.
                return connection.Query<bool>(sql, new { teamId }, commandType: CommandType.Text).Single();
            }
        }
    }
}
