using System;

namespace Trace.Clients.Tracker.Records.Models
{
    /// <summary>
    /// Container to receive and return client side display of Quality Review
    /// queries result 
    /// </summary>
    public class QualityReferenceDataItem
    {
        /// <summary>
        /// Flagged status
        /// </summary>
        public bool Flagged { get; set; }

        /// <summary>
        /// Reference Number
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Date the transaction was recorded
        /// </summary>
        public DateTime RecordedDate { get; set; }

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

        /// <summary>
        /// Whether this item is displayed as part of a reference search
        /// </summary>
        public bool IsDisplayingReferenceSearch { get; set; }

        /// <summary>
        /// HPUser bound to this quality reference search result item
        /// </summary>
        public string ReferenceUser { get; set; }

        /// <summary>
        /// Team bound to this quality reference search result item
        /// </summary>
        public string ReferenceTeam { get; set; }

        /// <summary>
        /// Date bound to this quality reference search result item
        /// </summary>
        public DateTime? ReferenceDate { get; set; }
    }
}
