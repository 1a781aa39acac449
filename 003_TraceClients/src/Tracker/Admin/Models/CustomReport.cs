/*
 * Holds a custom report's id, description and query text, all as strings.
 */
namespace Trace.Clients.Tracker.Admin.Models
{
    public class CustomReport
    {
        public string id { get; set; }
        public string description { get; set; }
        public string query { get; set; }
    }
}
