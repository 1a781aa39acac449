/*
 * Grants users or groups access to a transaction through PermissionDataAccess on the current
 * server's Aldavo database. Access comes either from a list of type-prefixed entries or from a
 * single user ID.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Trace.Common.Transactions.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Common.Transactions {

  public class Permission {
    public Permission(Server currentServer) {
      CurrentServer = currentServer;
    }

    public Server CurrentServer { get; set; }

    public void EnsurePermissions(Collection<string> usersGroups, int trackingNumber) {
      var permissionDataAccess = new PermissionDataAccess(CurrentServer.AldavoDb);
      // Entries are handled concurrently and share one PermissionDataAccess instance.
      Parallel.ForEach(
        usersGroups,
        usersGroup => {
          // Each entry must be one type character, a pipe and an ID; an empty entry has no first
          // character and throws. "R|jdoe" gives user "jdoe".
          var permissionType = usersGroup[0];
          var userOrGroupId = usersGroup.Replace($"{permissionType}|", string.Empty);
          // Any type other than 'R' is treated as a group.
          if (permissionType == 'R') {
            permissionDataAccess.EnsurePermissionUser(userOrGroupId, trackingNumber);
            return;
          }

          permissionDataAccess.EnsurePermissionGroup(userOrGroupId, trackingNumber);
        });
    }

    public void EnsurePermissions(string userID, int trackingNumber) {
      var permissionDataAccess = new PermissionDataAccess(CurrentServer.AldavoDb);
      permissionDataAccess.EnsurePermissionUser(userID, trackingNumber);
    }
  }
}
