/*
 * Exposes the transfer group permissions for a profile: listing its groups and the users in those
 * groups, adding a security group, removing one permission row, and checking whether a user is
 * permitted. Every call goes through the data access layer against the server's database.
 */
using System;
using System.Collections.Generic;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Admin.Profiles
{
    /// <summary>
    /// Thin wrapper over group permission data access. It opens a new data access object against
    /// AldavoDb on every call.
    /// </summary>
    public class GroupAccess
    {
        /// <summary>
        /// CurrentServer must be non-null before any method runs, because each method reads
        /// CurrentServer.AldavoDb.
        /// </summary>
        public GroupAccess(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        public Server CurrentServer { get; set; }

        public List<TransferGroupPermissionItem> GetGroups(Guid transferProfileID)
        {
            var dataAccess = new TransferGroupPermissionsDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetGroups(transferProfileID);
        }

        public List<TransferGroupPermissionUserItem> GetGroupUsers(Guid transferProfileID)
        {
            var dataAccess = new TransferGroupPermissionsDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetGroupUsers(transferProfileID);
        }

        /// <summary>
        /// Links the security group id, passed as a string, to the given profile.
        /// </summary>
        public void Create(Guid transferProfileID, string securityGroupID)
        {
            var dataAccess = new TransferGroupPermissionsDataAccess(CurrentServer.AldavoDb);
            dataAccess.Create(transferProfileID, securityGroupID);
        }

        /// <summary>
        /// Takes the id of the permission row itself, not a profile id.
        /// </summary>
        public void Delete(Guid transferGroupPermissionID)
        {
            var dataAccess = new TransferGroupPermissionsDataAccess(CurrentServer.AldavoDb);
            dataAccess.Delete(transferGroupPermissionID);
        }


        /// <summary>
        /// Passes only the user id to the data access layer, so no profile is given to the check.
        /// </summary>
        public bool IsAuthenticated(string userID)
        {
            var dataAccess = new TransferGroupPermissionsDataAccess(CurrentServer.AldavoDb);
            return dataAccess.IsUserPermitted(userID);
        }
    }
}
