/*
 * Pairs a question type id with its name.
 */
namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardTemplateSectionQuestionTypes
	{
		public int ScorecardTemplateSectionQuestionTypeID { get; set; }
		public string Name { get; set; }
	}
}
