/*
 * Describes a scorecard template with its state, report exclusion flag, last modifier, optional
 * folder and the sections that hold its questions.
 */
using System;

namespace Trace.Clients.Tracker.Quality.Models
{
	public class ScorecardTemplate
	{
		public string Name { get; set; }
		public int ScorecardTemplateID { get; set; }
		public bool IsExcludedFromReports { get; set; }
		public int TemplateState { get; set; }
		public DateTime DateModified { get; set; }
		public string ModifiedByUserID { get; set; }
		public string ModifiedByUserName { get; set; }
		public ScorecardTemplateSection[] Sections { get; set; }
		public int? ScorecardTemplateFolderId { get; set; }
	}
}
