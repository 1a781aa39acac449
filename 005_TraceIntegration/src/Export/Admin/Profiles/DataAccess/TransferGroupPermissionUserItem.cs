/*
 * Holds one user row returned by TransferGroupPermissions_RetrieveUsers for a transfer profile.
 */
namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferGroupPermissionUserItem
    {
        public string UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
