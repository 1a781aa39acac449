/*
 * Holds one transfer profile row; HospitalName stays null when the result set has no matching
 * column.
 */
using System;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferProfileItem
    {
        public Guid TransferProfileID { get; set; }
        public string TransferProfileName { get; set; }
        public bool IsEnabled { get; set; }
        public string HospitalName { get; set; }
    }
}
