/*
 * Row types for the quality scorecard reports. Each class only carries values that a query or
 * procedure fills by property name, and none holds logic or shared state. ScorecardUser identifies
 * a user by id, name parts and team. DurationForTeamResult and Survey carry measured results. The
 * empty classes give the remaining report procedures a type to map their rows to.
 */
using System;

namespace Trace.Clients.Tracker.Reports.Models
{
    /// <summary>
    /// A user that quality reports list, by RHA id and display name.
    /// </summary>
    public class ScorecardUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string TeamID { get; set; }
    }

    /// <summary>
    /// One agent's call durations on one Date: the average, the highest and the lowest, each held
    /// as a TimeSpan rather than a count of seconds.
    /// </summary>
    public class DurationForTeamResult
    {
        public string AgentFirstName { get; set; }
        public string AgentLastName { get; set; }
        public string AgentId { get; set; }
        public TimeSpan AverageDuration { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan HighDuration { get; set; }
        public TimeSpan LowDuration { get; set; }
    }

    /// <summary>
    /// A completed scorecard, as the completed-surveys report selects it.
    /// </summary>
    public class Survey
    {
        /// <summary>
        /// The nullable members (the dates, TrackingNumber, points, percent and DurationSeconds)
        /// can hold no value, so readers must check HasValue before use. IsFlagged is a plain bool
        /// and never null.
        /// </summary>
        public int ScorecardID { get; set; }
        public string ScorecardTemplateName { get; set; }
        public string CallAudioUrl { get; set; }
        public DateTime? RecordedDate { get; set; }
        public string EnteredBy { get; set; }
        public string EnteredByName { get; set; }
        public string ReviewedBy { get; set; }
        public int? TrackingNumber { get; set; }
        public double? PointsEarned { get; set; }
        public double? ScorecardPercent { get; set; }
        public string Comments { get; set; }
        public string Group { get; set; }
        public bool IsFlagged { get; set; }
        public int? DurationSeconds { get; set; }
        public DateTime? ReviewedDate { get; set; }
        public DateTime? FirstReviewedDate { get; set; }
        public DateTime? LastRevisedDate { get; set; }
    }

    // Rows of the quality report procedures; their columns are read by the report pages.
    public class ScoreCardResult { }
    public class ScoreCardTrendingResult { }
    public class ReviewerResult { }
    public class TeamDetailResult { }
    public class TrendingAverageScoreForTeamResult { }
    public class TrendingAverageScoreForAllTeamsResult { }
    public class TrendingAverageScoreForAllHospitalsResult { }
    public class ScorecardHighLowForTeamResult { }
    public class ReviewerSurvey { }
}
