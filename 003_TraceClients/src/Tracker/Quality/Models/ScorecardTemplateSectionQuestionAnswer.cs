/*
 * Defines one answer option of a template question, with its position, possible points, text and
 * section-fail and scorecard-fail flags.
 */
namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardTemplateSectionQuestionAnswer
	{
		public int ScorecardTemplateSectionQuestionAnswerID { get; set; }
		public int ScorecardTemplateSectionQuestionID { get; set; }
		public int DisplayOrder { get; set; }
		public int PointsPossible { get; set; }
		public bool IsSectionFail { get; set; }
		public bool IsScorecardFail { get; set; }
		public string AnswerText { get; set; }
	}
}
