/*
 * One team's show or hide setting for a single indexing field.
 */
namespace Trace.Clients.Tracker.Admin.Models
{
    public class IndexingDisplayOptions
    {
        public IndexDisplayField FieldId { get; set; }
        public bool IsDisplayed { get; set; }
    }
}
