using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using System.Data.SqlClient;

namespace Trace.Common.Transactions.DataAccess
{
    using System;
    using Trace.Common.Transactions.Models;
    using LandaRen.Core.Utilities;

    /// <summary>
    /// The assignment data access.
    /// </summary>
    public class AssignmentDataAccess
    {
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        private string ConnectionString { get; }

        /// <summary>
        /// Gets the assignment by tracking number.
        /// </summary>
        /// <param name="trackingNumber">
        /// The tracking number.
        /// </param>
        /// <returns>
        /// The <see cref="AssignmentDetails"/> list.
        /// </returns>
        public List<AssignmentDetails> GetAssignmentByTrackingNumber(int trackingNumber)
        {
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                connection.Open();
                // Buffered query: all rows are read into the list before the connection is
                // disposed, so the result stays usable after return.
                var output = connection.Query<AssignmentDetails>("Assignments_GetByTrackingNumber", new { TrackingNumber = trackingNumber }, null, true, null, CommandType.StoredProcedure).ToList();
                return output;
            }
        }

        /// <summary>
        /// Creates a new assignment entry.
        /// </summary>
        /// <param name="trackingNumber">
        /// The tracking number.
        /// </param>
        /// <param name="userId">
        /// The user ID.
        /// </param>
        /// <param name="groupId">
        /// The group ID.
        /// </param>
        public void CreateAssignment(int trackingNumber, string userId, string groupId)
        {
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                // The connection is not opened here; Dapper opens a closed connection for the call
                // and closes it again afterwards.
                connection.Execute("Assignments_Create", new { TrackingNumber = trackingNumber, ToUserId = userId, ToGroupId = groupId }, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Deletes a specific tracking number.
        /// </summary>
        /// <param name="trackingNumber">
        /// The tracking number.
        /// </param>
        public void DeleteTrackingNumber(int trackingNumber)
        {
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                // This removes assignments by tracking number alone, while the user and group
                // deletes below narrow by one assignee.
                connection.Execute("Assignments_DeleteTrackNo", new { TrackingNumber = trackingNumber }, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Deletes an assigned user.
        /// </summary>
        /// <param name="trackingNumber">
        /// The tracking number.
        /// </param>
        /// <param name="userId">
        /// The user identifier.
        /// </param>
        public void DeleteAssignedUser(int trackingNumber, string userId)
        {
            using (var connection = new SqlConnection(this.ConnectionString))
            {
                // Only the row for this user on the tracking number is targeted; group assignments
                // are passed no value here.
                connection.Execute("Assignments_DeleteUser", new { TrackingNumber = trackingNumber, ToUserId = userId }, null, null, CommandType.StoredProcedure);
            }
        }

         /// <summary>
         /// The get user name.
         /// </summary>
         /// <param name="userId">
         /// The user id.
         /// </param>
         /// <returns>
         /// The <see cref="string"/>.
         /// </returns>
         public string GetUserName(string userId)
         {
             using (var connection = new SqlConnection(this.ConnectionString))
             {
                 // ISNULL returns the id itself when the row exists but its full name is null, so
                 // a known user always yields some display text.
                 var queryString = "SELECT ISNULL(CalcFullName1, @userId) FROM Aldavo.dbo.RHA WHERE RHA_ID=@userId";
                 // Single throws when the id matches no row or more than one, so an unknown user
                 // id fails rather than returning a fallback name.
                 var output = connection.Query<string>(queryString, new { userId }, null, true, null, CommandType.Text).Single();
                 return output;
             }
         }

         /// <summary>
         /// The delete assigned group.
         /// </summary>
         /// <param name="trackingNumber">
         /// The tracking number.
         /// </param>
         /// <param name="groupId">
         /// The group id.
         /// </param>
         public void DeleteAssignedGroup(int trackingNumber, string groupId)
         {
             using (var connection = new SqlConnection(this.ConnectionString))
             {
                 connection.Execute("Assignments_DeleteGroup", new { TrackingNumber = trackingNumber, ToGroupId = groupId }, null, null, CommandType.StoredProcedure);
             }
         }

         /// <summary>
         /// The get group name.
         /// </summary>
         /// <param name="groupId">
         /// The group id.
         /// </param>
         /// <returns>
         /// The <see cref="string"/>.
         /// </returns>
         public string GetGroupName(string groupId)
         {
             using (var connection = new SqlConnection(this.ConnectionString))
             {
                 // When the group row exists with a null name, the group id comes back as the
                 // display name.
                 var queryString = "SELECT ISNULL(GroupName, @groupId) FROM Aldavo.dbo.SecGroupMaster WHERE SecGroupID=@groupId";
                 // Single throws unless exactly one group row matches, so an unknown group id
                 // raises instead of yielding null.
                 var output = connection.Query<string>(queryString, new { groupId }, null, true, null, CommandType.Text).Single();
                 return output;
             }
         }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssignmentDataAccess"/> class.
        /// </summary>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        public AssignmentDataAccess(string connectionString)
        {
            // The sanitized string is stored once, so every method in this class connects with the
            // same value.
            this.ConnectionString = connectionString.SanitizeConnectionString();
        }
    }
}
