/*
 * Plain holder linking a DNIS value to a team name and a default DTMF.
 */
namespace Trace.Clients.Tracker.Admin.Models
{
    public class DnisItem
    {
        public string DefaultDtmf { get; set; }
        public string DNIS { get; set; }
        public string TeamName { get; set; }
    }
}
