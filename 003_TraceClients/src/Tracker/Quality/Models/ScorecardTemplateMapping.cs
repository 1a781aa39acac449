/*
 * Links a scorecard template to a team and a mapping transaction type by id.
 */
namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardTemplateMapping
	{
		public int ScorecardTemplateMappingId { get; set; }
		public int ScorecardTemplateId { get; set; }
		public int MappingTransactionTypeId { get; set; }
		public string TeamId { get; set; }
	}
}
