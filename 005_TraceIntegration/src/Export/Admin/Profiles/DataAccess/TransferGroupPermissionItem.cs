/*
 * Holds one group-permission row of a transfer profile, which Dapper fills from
 * TransferGroupPermissions_Retrieve by matching column names.
 */
using System;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferGroupPermissionItem
    {
        public Guid TransferGroupPermissionID { get; set; }
        public Guid TransferProfileID { get; set; }
        public string SecGroupID { get; set; }
        public string GroupName { get; set; }
    }
}
