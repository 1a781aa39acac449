using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.DataAccess
{
    using Trace.Common.Transactions.Models;

    /// <summary>
    /// The assignment favorites data access.
    /// </summary>
    public class AssignmentFavoritesDataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssignmentFavoritesDataAccess"/> class.
        /// </summary>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        public AssignmentFavoritesDataAccess(string connectionString)
        {
            // The string is sanitized once here, but the public setter lets a caller replace it
            // later with an unsanitized value.
            this.ConnectionString = connectionString.SanitizeConnectionString();
        }

        // Properties
        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets the assignment favorites by user and team.
        /// </summary>
        /// <param name="userId">
        /// The user id.
        /// </param>
        /// <param name="teamId">
        /// The team id.
        /// </param>
        /// <returns>
        /// The <see cref="AssignmentFavoritesDetails"/> list.
        /// </returns>
        public List<AssignmentFavoritesDetails> GetAssignmentFavoritesByUserAndTeam(string userId, string teamId)
        {
            // The query is buffered, so the rows are materialized before the connection closes at
            // the end of the using block.
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                connection.Open();
                // Favorites are keyed by both the owning user and the team, so the same user sees
                // a separate list for each team.
                var output = connection.Query<AssignmentFavoritesDetails>("AssignmentFavorites_GetByUserAndTeam", new { UserId = userId, TeamID = teamId }, null, true, null, CommandType.StoredProcedure).ToList();
                return output;
            }
        }

        /// <summary>
        /// Creates an assignment favorite.
        /// </summary>
        /// <param name="userId">
        /// The user id.
        /// </param>
        /// <param name="teamId">
        /// The team id.
        /// </param>
        /// <param name="assignmentUserId">
        /// The assignment user id.
        /// </param>
        /// <param name="assignmentGroupId">
        /// The assignment group id.
        /// </param>
        public void CreateAssignmentFavorite(string userId, string teamId, string assignmentUserId, string assignmentGroupId)
        {
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                // One favorite carries both an assignee user id and an assignee group id; which of
                // them may be null is left to the stored procedure.
                connection.Execute("AssignmentFavorites_Create", new { UserId = userId, TeamID = teamId, AssignmentUserId = assignmentUserId, AssignmentGroupId = assignmentGroupId }, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Deletes an assignment favorite.
        /// </summary>
        /// <param name="assignmentFavoriteId">
        /// The assignment favorite id.
        /// </param>
        public void DeleteAssignmentFavorite(int assignmentFavoriteId)
        {
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                // The delete works on the favorite's own id, not on the user and team pair used
                // for the lookup.
                connection.Execute("AssignmentFavorites_Delete", new { AssignmentFavoriteId = assignmentFavoriteId }, null, null, CommandType.StoredProcedure);
            }
        }
    }
}
