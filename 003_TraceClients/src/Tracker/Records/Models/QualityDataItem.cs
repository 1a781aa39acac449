using System;

namespace Trace.Clients.Tracker.Records.Models
{
    /// <summary>
    /// Container to receive and return client side display of Quality Review
    /// queries result 
    /// </summary>
    public class QualityDataItem
    {
        /// <summary>
        /// Unique Row ID for database operations
        /// </summary>
        public Guid RowId { get; set; }

        /// <summary>
        /// Flagged status
        /// </summary>
        public bool Flagged { get; set; }

        /// <summary>
        /// Tracking Number
        /// </summary>
        public int TrackingNumber { get; set; }

        /// <summary>
        /// TalteRo group, department, or location
        /// </summary>
        public string Group { get; set; }

		/// <summary>
		/// TalteRo Location ID used to repeat search on Reference
		/// </summary>
		public string GroupId { get; set; }

        /// <summary>
        /// TalteRo user who recorded the transaction
        /// </summary>
        public string EnteredBy { get; set; }

        /// <summary>
        /// Date the transaction was recorded
        /// </summary>
        public DateTime RecordedDate { get; set; }

		/// <summary>
		/// Length in seconds of audio recording
		/// </summary>
		public int? DurationSeconds { get; set; }

        /// <summary>
        /// Date the transaction was reviewed.
        /// A null value indicates that the transaction has not been reviewed,
        /// a date value that it has.
        /// </summary>
        public DateTime? ReviewedDate { get; set; }

        /// <summary>
        /// Name of Quality Reviewer
        /// </summary>
        public string ReviewedByName { get; set; }

		/// <summary>
		/// Transaction type
		/// </summary>
		public string TranType { get; set; }

		/// <summary>
		/// Transaction subtype
		/// </summary>
		public string SubTranType { get; set; }

        /// <summary>
        /// State of Quality Review
        /// </summary>
        public int State { get; set; }

	    /// <summary>
	    /// Selected Scorecard Template
	    /// </summary>
	    public int TemplateId { get; set; }

	    /// <summary>
	    /// Selected scorecard template name
	    /// </summary>
	    public string TemplateName { get; set; }

	    /// <summary>
	    /// Scorecard selected for Tracking Number on this Quality Review
	    /// </summary>
	    public int ScorecardId { get; set; }
	}
}
