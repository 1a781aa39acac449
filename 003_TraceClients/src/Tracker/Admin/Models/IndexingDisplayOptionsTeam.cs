/*
 * One home team, with a flag for whether its indexing display settings are customized.
 */
namespace Trace.Clients.Tracker.Admin.Models
{
    public class IndexingDisplayOptionsTeam
    {
        public string HomeTeam { get; set; }
        public string HomeTeamDescription { get; set; }
        public bool IsCustomized { get; set; }
    }
}
