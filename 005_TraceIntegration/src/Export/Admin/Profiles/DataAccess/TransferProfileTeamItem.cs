/*
 * Holds one team-to-profile link row; TeamDescription stays null when the result set has no
 * matching column.
 */
using System;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferProfileTeamItem
    {
        public Guid TransferProfileTeamID { get; set; }
        public Guid TransferProfileID { get; set; }
        public string TeamID { get; set; }
        public string TeamDescription { get; set; }
    }
}
