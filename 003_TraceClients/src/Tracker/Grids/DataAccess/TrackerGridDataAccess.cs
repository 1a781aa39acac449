/*
 * Reads and writes per-user and per-team grid column layouts through stored procedures, using
 * Dapper to map parameters and rows. Each method opens a new SqlConnection from the sanitized
 * string kept by the constructor and disposes it at the end. Saving inserts one row per column and
 * deletes nothing, so clearing an existing layout is left to the separate delete methods.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common.CustomFields;
using Trace.Clients.Tracker.Grids.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Grids.DataAccess
{
    public class TrackerGridDataAccess
    {
        public TrackerGridDataAccess(string conString)
        {
            ConnectionString = conString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        internal void DeleteTeamItems(string teamId, short gridId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute("TrackerTeamGrids_Delete", new { TeamId = teamId, GridId = gridId }, commandType: CommandType.StoredProcedure);
            }
        }

        internal void DeleteUserItems(string userId, short gridId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute("TrackerUserGrids_Delete", new { UserId = userId, GridId = gridId }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Both user and team IDs go to the procedure, which alone decides what the returned value
        /// means.
        /// </summary>
        internal short HasCustomization(string userId, string teamId, short gridId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                // Single requires exactly one row; none or several throw
                // InvalidOperationException, and the short is returned as the procedure gives it.
                var result =
                    cn.Query<short>("TrackerGrids_HasCustomization",
                        new { UserId = userId, TeamId = teamId, GridId = gridId },
                        buffered: true,
                        commandType: CommandType.StoredProcedure).Single();

                return result;
            }
        }

        internal List<TrackerGridItem> LoadCustomization(string userId, string teamId, short gridId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                // Buffered ToList reads every row before the connection is disposed, and no rows
                // give an empty list.
                var columns = cn.Query<TrackerGridItem>("TrackerGrids_LoadCustomization",
                    new { UserId = userId, TeamId = teamId, GridId = gridId },
                    buffered: true,
                    commandType: CommandType.StoredProcedure).ToList();

                return columns;
            }
        }

        internal void SaveTeamCustomization(string teamId, short gridId, List<TrackerGridItem> columns)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                // One insert per column on the same connection with no transaction, so an empty
                // list inserts nothing and a failure midway keeps the rows already inserted.
                foreach (var column in columns)
                {
                    // ColumnType is passed as its short value, and the team and grid IDs are
                    // repeated on every row.
                    cn.Execute("TrackerTeamGrids_Insert",
                        new
                        {
                            TeamId = teamId,
                            GridId = gridId,
                            ColumnName = column.ColumnName,
                            ColumnType = (short)column.ColumnType,
                            DisplayColumnAs = column.DisplayColumnAs,
                            DisplayOrder = column.DisplayOrder
                        },
                        commandType: CommandType.StoredProcedure);
                }
            }
        }

        internal void SaveUserCustomization(string userId, short gridId, List<TrackerGridItem> columns)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                // Same per-column insert loop as the team save, keyed by user instead of team,
                // with the same partial-save behaviour on failure.
                foreach (var column in columns)
                {
                    cn.Execute("TrackerUserGrids_Insert",
                        new
                        {
                            UserId = userId,
                            GridId = gridId,
                            ColumnName = column.ColumnName,
                            ColumnType = (short)column.ColumnType,
                            DisplayColumnAs = column.DisplayColumnAs,
                            DisplayOrder = column.DisplayOrder
                        },
                        commandType: CommandType.StoredProcedure);
                }
            }
        }
    }
}
