/*
 * Reads and changes security groups and their user memberships in SQL Server through Dapper. Most
 * calls use stored procedures, and inline SQL handles team filtering, a user's group list and
 * audit names. Every public method opens and disposes its own connection from the one connection
 * string set in the constructor, so no connection or transaction is shared between calls. The add
 * and remove membership methods first write the change. They then call the private name lookup and
 * pass a readable message to the supplied TrackerAudit.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using Trace.Clients.Tracker.Users.Models;
using Trace.Clients.Tracker.Auditing;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Users.DataAccess
{
    public class GroupsDataAccess
    {
        public GroupsDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; }

        #region "Security Groups"
        /// <summary>
        /// Returns true for any non-zero value from the procedure; Single throws unless exactly one
        /// row comes back.
        /// </summary>
        public bool IsGroupFound(string groupId)

        {
            int exists;
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                exists = conn.Query<int>("SecGroupMaster_DoesGroupExist", new { SecGroupId= groupId }, commandType: CommandType.StoredProcedure).Single();
            }
            return exists != 0;
        }
        public void CreateGroup(string groupId, string groupName, string description, bool isActive,bool isList,bool isAssign,bool isResults)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SecGroupMaster_InsertGroup", new { SecGroupId = groupId, GroupName = groupName, Description = description, IsActive = isActive, IsList = isList, IsAssign = isAssign, IsResults = isResults }, commandType: CommandType.StoredProcedure);
            }
        }
        public List<SecurityGroupItem> GetSecurityGroups()
        {
            IEnumerable<SecurityGroupItem> groups;
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                groups = conn.Query<SecurityGroupItem>("SecGroupMaster_GetSecurityGroups", commandType: CommandType.StoredProcedure);
            }
            // Dapper buffers Query results by default, so the rows are already read when the
            // connection is disposed, and ToList after the using block does not touch the
            // database.
            return groups.ToList();
        }

        public List<SecurityGroupItem> GetSecurityGroupsWithTeam(List<string> teams)
        {
            IEnumerable<SecurityGroupItem> groups;
            // DISTINCT collapses a group linked to several of the listed teams: group G on teams A
            // and B, with teams [A, B], joins to two rows and returns one. The aliases map the
            // flag columns onto the SecurityGroupItem property names.
            string query = @"SELECT DISTINCT SGM.[SecGroupID]
		  ,[GroupName]
		  ,[Description]
		  ,[Active] as [IsActive]
		  ,[ShowInList] as [IsShownInList]
		  ,[ShowInAssign] as [IsShowInAssign]
		  ,[ShowInResults] as [IsShownInResults]
	FROM 
		[Aldavo].[dbo].[SecGroupMaster] SGM
    INNER JOIN 
        [Aldavo].[dbo].[TeamSecGroup] TSG ON SGM.SecGroupID = TSG.SecGroupID
    WHERE TSG.[Team] IN @Teams order by GroupName;";
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Dapper expands the Teams list into one parameter per element for IN @Teams, and
                // an empty list yields no rows.
                groups = conn.Query<SecurityGroupItem>(query, new { Teams = teams }, commandType: CommandType.Text);
            }
            return groups.ToList();
        }
        #endregion
        #region "UserGroups" 
        public List<GroupUserListItem> GetUsersInGroup(string groupId)
        {
            IEnumerable<GroupUserListItem> users;
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                users = conn.Query<GroupUserListItem>("Users_ListBySecurityGroup", new { SecGroupId= groupId }, commandType: CommandType.StoredProcedure);
            }
            return users.ToList();
        }
        public void DeleteUserInGroup(string groupId, string userId, TrackerAudit auditUser, string userIdForAudit)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SecGroupMembers_Delete", new { SecGroupId = groupId, UserId = userId }, commandType: CommandType.StoredProcedure);
            }
           // The names are read after the delete. The lookup reads only the user and group tables,
           // not membership, so the removed user still resolves.
           var detail = GetUserGroupDetail(userId, groupId);
            auditUser.SecurityGroupChange(userIdForAudit,
                $"Removing User '{detail.FullName}' (User ID: {userId}) from Group '{detail.GroupName}' (Group ID: {groupId})", false);
        }

        public void AssignUsersToGroup(string[] userIdList, string securityGroupId, TrackerAudit auditUser, string userIdForAudit)
        {
            // Each user is inserted and audited before the next. If a call throws, users already
            // handled stay added and audited. An empty array does nothing.
            foreach (var u in userIdList)
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Execute("SecGroupMembers_Insert", new { SecGroupId = securityGroupId, UserId = u }, commandType: CommandType.StoredProcedure);
                }
                var detail = GetUserGroupDetail(u, securityGroupId);
                auditUser.SecurityGroupChange(userIdForAudit, $"Adding User '{detail.FullName}' (User ID: {u}) to Group '{detail.GroupName}' (Group ID: {securityGroupId})", true);
            }
        }
        public Dictionary<string, string> GetUserGroups(string userId)
        {
            IEnumerable<dynamic> dtGroups;
            string sqlGetUserSecGroups = @"
SELECT m.SecGroupID, m.[Description]
FROM aldavo.dbo.SecGroupMaster m
INNER JOIN aldavo.dbo.SecGroupMembers u ON m.SecGroupID = u.SecGroupID
WHERE u.RHA_ID = @UserID
ORDER BY m.[Description]";
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                dtGroups = conn.Query(sqlGetUserSecGroups, new { UserID = userId }, commandType: CommandType.Text);
            }
            // Keys are group IDs and values are descriptions; ToDictionary throws if the same
            // group ID comes back twice.
            return dtGroups.ToDictionary<dynamic, string, string>(r => (string) r.SecGroupID, r => (string)r.Description);
        }
        #endregion
        #region "Private Methods"
        /// <summary>
        /// The last SELECT reads only variables, so it always returns exactly one row and Single
        /// does not throw when the user or group is missing. The missing name is then null, and the
        /// audit message shows it as empty.
        /// </summary>
        private UserGroupDetail GetUserGroupDetail(string userId, string groupId)
        {
            UserGroupDetail detail;
            string query = @"
DECLARE @FullName varchar(100);
DECLARE @GroupName varchar(100);

SELECT @FullName = CalcFullName1
	FROM RHA
WHERE RHA_ID = @UserID;

SELECT @GroupName = GroupName
	FROM SecGroupMaster
WHERE SecGroupID = @SecGroupID;

SELECT @FullName AS FullName, @GroupName AS GroupName;";
          
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                detail = conn.Query<UserGroupDetail>(query, new { UserId = userId, SecGroupID = groupId }, commandType: CommandType.Text).Single();
            }

            return detail;
        }
        #endregion
    }
}
