using System;

namespace Trace.Clients.Tracker.Records.Models
{
	/// <summary>
	/// Container to aggregate various client side search parameters as produced by the GUI
	/// </summary>
	public class QualityReferenceItemQuery
	{
        /// <summary>
        /// ReferenceNumber number to search for
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Checked when query is restricted among transactios marked as "flagged" (may also be
        /// combined with Scored parameter)
        /// </summary>
        public bool? IsFlagged { get; set; }

        /// <summary>
        /// Checkbox flag for allowing transactions marked as not applicable
        /// </summary>
        public bool? IsNotApplicable { get; set; }

        /// <summary>
        /// When filled, this query item filters on audio recodings that have been scored or not
        /// 0 Not Scored
        /// 1 Unscored
        /// 2 Scored
        /// </summary>
        public int? Scored { get; set; }

        /// <summary>
        /// 0 Incomplete - checkbox allowing transactions marked as incomplete
        /// 1 Complete - checkbox allowing transactions marked as complete
        /// </summary>
        public bool? IsStatus { get; set; }

        /// <summary>
        /// Optional limit to seletion results of audio recordings
        /// </summary>
        public int? RandomSelectionCount { get; set; }

	    /// <summary>
	    /// Optional Template Id to filter search results by
	    /// </summary>
	    public int? ScorecardTemplateId { get; set; }

		/// <summary>
		/// Date Range Start Recorded Date
		/// </summary>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Date Range End Recorded Date
		/// </summary>
		public DateTime EndDate { get; set; }

		/// <summary>
		/// When true, this query restricts transactions among reviewed in time range, not recorded
		/// </summary>
        public bool IsReviewedTypeSearch { get; set; }

		/// <summary>
		/// External team id (TalteRo LocationId) used to filter references
		/// </summary>
		public int? ExternalTeamId { get; set; }

		/// <summary>
		/// External user id (TalteRo referral number) used to filter references
		/// </summary>
		public int? ExternalUserId { get; set; }

		/// <summary>
		/// Trace team id (TalteRo LocationId) used to filter references
		/// </summary>
		public string TraceTeamId { get; set; }

		/// <summary>
		/// Trace user id (HPUserID) used to filter references
		/// </summary>
		public string TraceUserId { get; set; }

        /// <summary>
        /// Ddate used to filter references
        /// </summary>
        public DateTime? ReferenceDate { get; set; }
    }
}
