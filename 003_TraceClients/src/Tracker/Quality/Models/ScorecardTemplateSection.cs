/*
 * Groups template questions under a named section, placed by DisplayOrder within its parent
 * template.
 */
namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardTemplateSection
	{
		public int ScorecardTemplateSectionID { get; set; }
		public int ScorecardTemplateID { get; set; }
		public int DisplayOrder { get; set; }
		public string Name { get; set; }
		public ScorecardTemplateSectionQuestion[] Questions { get; set; }
	}
}
