/*
 * Defines one template question with its type id, position, text, whether not-applicable is
 * allowed, and the answer options it offers.
 */
namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardTemplateSectionQuestion
	{
		public int ScorecardTemplateSectionQuestionID { get; set; }
		public int ScorecardTemplateSectionID { get; set; }
		public int ScorecardTemplateSectionQuestionTypeID { get; set; }
		public int DisplayOrder { get; set; }
		public string QuestionText { get; set; }
		public bool AllowNotApplicable { get; set; }

		public ScorecardTemplateSectionQuestionAnswer[] Answers { get; set; }
	}
}
