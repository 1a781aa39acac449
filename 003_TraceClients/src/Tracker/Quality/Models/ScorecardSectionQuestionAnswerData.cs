/*
 * Holds one recorded answer in a scorecard section, linking it to a template question and chosen
 * template answer, with a not-applicable flag, comments and an optional bookmark.
 */
namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardSectionQuestionAnswerData
	{
		public int ScorecardSectionQuestionAnswerId { get; set; }
		public int ScorecardSectionId { get; set; }
		public int ScorecardTemplateSectionQuestionId { get; set; }
		public int ScorecardTemplateSectionQuestionAnswerId { get; set; }
		public bool IsNotApplicable { get; set; }
		public string Comments { get; set; }
		public float? Bookmark { get; set; }
	}
}
