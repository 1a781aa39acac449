/*
 * Reads quality-report data from SQL Server through Dapper. Each public method opens its own
 * connection, runs either a stored procedure or inline SQL, maps the rows onto a model type by
 * column name, and returns a fully materialized list. The only shared state is the connection
 * string. LoadAllUsersWithRecords first calls GetSecurityGroupsForUser on a separate connection
 * and then feeds that list into its own query. AuditScorecardData is the row shape for the audit
 * procedure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using Trace.Clients.Tracker.Reports.Models;


namespace Trace.Clients.Tracker.Reports.DataAccess
{
    internal class QualityDataAccess
    {
        /// <summary>
        /// Kept only so that each method can create a fresh SqlConnection. Nothing is held open
        /// between calls, so the methods can be called in any order.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Nothing is checked here. A malformed or null connection string only shows up when a
        /// method builds or opens its connection.
        /// </summary>
        public QualityDataAccess(string connection)
        {
            this.connectionString = connection;
        }

        public List<ScoreCardResult> GetTemplateAnalysis(int tenantId, DateTime startDate, DateTime endDate, int scoreCardId, string teamId, string userId)
        {
            // Dapper opens the closed connection itself, and the using block disposes it. Calling
            // ToList reads every row before that disposal happens.
            using (var conn = new SqlConnection(connectionString))
            {
                // Dapper turns each property of the anonymous object into an @-named procedure
                // parameter, so these property names must match the procedure's parameter names. A
                // null teamId or userId is sent as SQL NULL.
                return conn.Query<ScoreCardResult>("Quality_Report_TemplateAnalysis", 
                    new {ScorecardTemplateId = scoreCardId, StartDate =startDate, EndDate = endDate, TeamId = teamId, UserId = userId, TenantId = tenantId},
                    commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// The nullable scoreCardId is passed through as SQL NULL when it has no value. How the
        /// procedure reacts to that is decided in SQL, not here.
        /// </summary>
        public List<ScoreCardTrendingResult> GetScoreCardTrending(int tenantId, DateTime startDate, DateTime endDate, int? scoreCardId, string teamId, string userId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<ScoreCardTrendingResult>("Quality_Report_ScoreCardTrending", 
                    new {ScorecardTemplateId = scoreCardId, StartDate =startDate, EndDate = endDate, TeamId = teamId, UserId = userId, TenantId = tenantId},
                    commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }
       
        /// <summary>
        /// Sends only the date window, the team and the tenant. Rows come back as ReviewerResult
        /// through name-based column mapping.
        /// </summary>
        public List<ReviewerResult> GetReviewer(int tenantId, DateTime startDate, DateTime endDate, string teamId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<ReviewerResult>("Quality_Report_Reviewer",
                    new { StartDate = startDate, EndDate = endDate, TeamId = teamId, TenantId = tenantId },
                    commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Follows the same pattern as GetReviewer with a different procedure and result type.
        /// </summary>
        public List<TeamDetailResult> GetTeamDetail(int tenantId, DateTime startDate, DateTime endDate, string teamId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<TeamDetailResult>("Quality_Report_TeamDetail",
                    new { StartDate = startDate, EndDate = endDate, TeamId = teamId, TenantId = tenantId },
                    commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// The scorecard id arrives as a string, and its value chooses which of two procedures
        /// runs.
        /// </summary>
        public List<TrendingAverageScoreForTeamResult> GetTeamMemberAverage(int tenantId, DateTime startDate, DateTime endDate, string teamId, string scoreCardId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // A null id selects the all-scorecards procedure, which gets no ScoreCardId
                // parameter. Any other value is run through int.Parse: "12" becomes 12, but "" or
                // "abc" throws FormatException before any query is sent.
                if (scoreCardId == null)
                {
                    return conn.Query<TrendingAverageScoreForTeamResult>("Quality_Report_TrendingAverageAllScoreCards",
                                   new { StartDate = startDate, EndDate = endDate, TeamId = teamId, TenantId = tenantId },
                                   commandType: System.Data.CommandType.StoredProcedure).ToList();
                }

                return conn.Query<TrendingAverageScoreForTeamResult>("Quality_Report_TrendingAverageSpecificScoreCard",
                                   new { StartDate = startDate, EndDate = endDate, TeamId = teamId, ScoreCardId = int.Parse(scoreCardId), TenantId = tenantId },
                                   commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Returns one row per user who made a StateType 2 history change on a scorecard that has
        /// review rows. The method takes no filter parameters, so nothing narrows the result by
        /// tenant or date.
        /// </summary>
        public List<ScorecardUser> GetAuditedUsers()
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // GROUP BY collapses repeated reviews by the same user into one row, and the ORDER
                // BY sorts the list by display name.
                var sql = @"SELECT 
            r.RHA_ID AS ID,
                r.CalcFullName2 AS [Name]
                FROM 
            ScorecardReviews sr
            INNER JOIN ScorecardHistory sh ON sr.ScorecardBeingReviewedID = sh.ScorecardID AND sh.StateType = 2
            INNER JOIN RHA r ON sh.UserChanged = r.RHA_ID
            GROUP BY r.RHA_ID, r.CalcFullName2
                ORDER BY r.CalcFullName2";
                
                return conn.Query<ScorecardUser>(sql, commandType: System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// As in GetTeamMemberAverage, a null scoreCardId chooses the all-scorecards procedure.
        /// Here, though, a non-null id is passed through as the raw string rather than parsed to
        /// int.
        /// </summary>
        public List<TrendingAverageScoreForAllTeamsResult> GetTeamAverage(int tenantId, DateTime startDate, DateTime endDate, string teamId, string scoreCardId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                if (scoreCardId == null)
                {
                    return conn.Query<TrendingAverageScoreForAllTeamsResult>("Quality_Report_TrendingAverageTeamAllScoreCards",
                                   new { StartDate = startDate, EndDate = endDate, TenantId = tenantId },
                                   commandType: System.Data.CommandType.StoredProcedure).ToList();
                }

                return conn.Query<TrendingAverageScoreForAllTeamsResult>("Quality_Report_TrendingAverageTeamSpecificScoreCard",
                                   new
                                   {
                                       StartDate =startDate, 
                                       EndDate = endDate, 
                                       ScoreCardId = scoreCardId, 
                                       TenantId= tenantId
                                   },
                                   commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Returns per-agent duration figures for a team. The minutes threshold is converted to a
        /// TimeSpan before it is sent.
        /// </summary>
        public List<DurationForTeamResult> GetDurationForTeam(int tenantId, DateTime startDate, DateTime endDate, string teamId, int excludeDurationMinutes)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // new TimeSpan(0, m, 0) normalizes overflowing minutes, so 90 becomes 01:30:00.
                // The value is bound to a parameter named exactly ExcludeDuractionMinutes, so the
                // procedure's parameter must use that spelling.
                var results = conn.Query<DurationForTeamResult>("Quality_Report_DurationForTeam",
                    new { StartDate = startDate, EndDate = endDate, TeamId = teamId, TenantId = tenantId, ExcludeDuractionMinutes = new TimeSpan(0, excludeDurationMinutes, 0) },
                    commandType: System.Data.CommandType.StoredProcedure).ToList();

                // Builds a new DurationForTeamResult for each row, copying only the seven listed
                // properties. Any other property of that type keeps its default value in the
                // returned list.
                return results.Select(recording => new DurationForTeamResult
                {
                    AgentFirstName = recording.AgentFirstName,
                    AgentLastName = recording.AgentLastName,
                    AgentId = recording.AgentId, 
                    AverageDuration = recording.AverageDuration,
                    Date = recording.Date,
                    HighDuration = recording.HighDuration,
                    LowDuration = recording.LowDuration
                }).ToList();
            }
        }

        /// <summary>
        /// Passes the tenant, the team and the date window to the high/low procedure and returns
        /// its rows unchanged.
        /// </summary>
        public List<ScorecardHighLowForTeamResult> GetScorecardHighLowForTeam(int tenantId, DateTime startDate, DateTime endDate, string teamId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<ScorecardHighLowForTeamResult>("Quality_Report_ScorecardHighLowForTeam",
                                   new { StartDate = startDate, EndDate = endDate, TenantId = tenantId, TeamId = teamId },
                                   commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Lists users tied to recent records that the given user can see, either through a shared
        /// security group or by being the record's RHA.
        /// </summary>
        public IEnumerable<ScorecardUser> LoadAllUsersWithRecords(string userId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // The window is the last 180 days, measured against the local clock. Then and Now
                // are fixed once here so that both BETWEEN bounds come from the same instant.
                var now = DateTime.Now;
                var then = now.AddDays(-180);
                // This opens a second, separate connection and has to finish first, because the
                // returned group list becomes the @SecurityGroups parameter below.
                var securityGroups = GetSecurityGroupsForUser(userId);

                // This runs as one batch. It stages the matching track numbers in a temp table,
                // then selects distinct users from those records, skipping ABORTED rows. Because
                // TS.IsHidden = 0 sits in the WHERE clause, records with no matching Aldavo row
                // are dropped as well, since NULL = 0 is not true. Dapper expands IN
                // @SecurityGroups into one parameter per list item, and an empty list matches no
                // groups, leaving only the UserId condition.
                var sql = @"SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
BEGIN TRANSACTION
CREATE TABLE #tmpAldavoSearchList
(
	TrackNo int
)

INSERT INTO #tmpAldavoSearchList


SELECT CS.TrackNo
	FROM AldaVo.dbo.CoreTransactionDataView AS CS
		LEFT JOIN AldaVo.dbo.CoreTransactionSecGroupView AS S
			ON CS.TrackNo = S.TrackNo
		LEFT JOIN Aldavo.dbo.CoreTransactionRhaView AS R 
			ON CS.TrackNo = R.TrackNo
		LEFT JOIN Aldavo.dbo.VCPatient AS P
			ON P.TrackNo = CS.TrackNo
WHERE (CS.TranDate BETWEEN @Then and @Now)
		AND (S.SecGroupID IN @SecurityGroups OR R.RHA_ID = @UserId)

SELECT DISTINCT
	RHA.RHA_ID AS [ID],
    RHA.LastName + ', ' + RHA.FirstName AS [Name],
    RHA.LastName AS LastName,
    RHA.FirstName AS FirstName,
    RHA.HomeTeam AS TeamID
	FROM #tmpAldavoSearchList AS r
		INNER JOIN Aldavo.dbo.VCTCommonData AS vc 
			ON r.TrackNo = vc.TrackNo
		INNER JOIN Aldavo.dbo.RHA AS RHA 
		  ON vc.DemRHA_ID = RHA.RHA_ID 
		LEFT JOIN Aldavo.dbo.Aldavo TS
			ON TS.TrackingNumber = r.TrackNo
		LEFT JOIN Aldavo.dbo.AV_Items A
			ON vc.TrackNo = A.TrackNo
		LEFT JOIN Aldavo.dbo.CallCopyQueue C
			ON vc.TrackNo = C.TrackingNumber
	WHERE vc.Status <> 'ABORTED' AND TS.IsHidden = 0

DROP TABLE #tmpAldavoSearchList
COMMIT TRANSACTION";

                // No commandType is given, so the SQL runs as text. Name is built as "LastName,
                // FirstName".
                return conn.Query<ScorecardUser>(sql, new { Then = then, Now = now, SecurityGroups = securityGroups, UserId = userId }).ToList();
            }
        }

        /// <summary>
        /// Returns the first column of each row as a string, which gives one group id per row. An
        /// unknown user simply yields an empty list.
        /// </summary>
        private List<string> GetSecurityGroupsForUser(string userId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // This is a three-part name, so the procedure is resolved in the Aldavo database
                // no matter which database the connection string selects.
                return conn.Query<string>("Aldavo.[dbo].SecGroupMembers_RetrieveUser",
                    new { UserId = userId}, commandType:
                    System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Returns completed scorecards whose most recent StateType 2 change falls within the date
        /// window, optionally narrowed to one user and one team.
        /// </summary>
        public List<Survey> GetCompletedSurveys(int tenantId, string userId, string teamId, DateTime startDate, DateTime endDate)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // The two SQL variants differ only in the extra v.DemRHA_ID = @UserId filter,
                // which a null or empty userId skips. In both variants, h is pinned to the latest
                // StateType 2 history entry (ORDER BY DESC) and h2 to the earliest (ASC).
                // ReviewedDate and LastRevisedDate both come from h.DateChange, and CallAudioUrl
                // is always an empty string.
                var sql = string.IsNullOrEmpty(userId)
                    ? @"SELECT s.ScorecardID
	,t.[Name] AS ScorecardTemplateName
	,'' AS CallAudioUrl
	,v.TranDate AS RecordedDate
	,r.RHA_ID AS EnteredBy
    ,(SELECT CalcFullName2 FROM RHA WHERE RHA_ID = r.RHA_ID) AS EnteredByName
	,(SELECT CalcFullName2 FROM RHA WHERE RHA_ID = h.UserChanged) AS ReviewedBy
	,s.TrackingNumber AS TrackingNumber
	,s.PointsEarned
    ,s.[CalcScorecardPercent] AS [ScorecardPercent]
	,s.Comments
	,tm.[Description] AS [Group]
	,s.IsFlagged
	,a.DurationSeconds AS DurationSeconds
	,h.DateChange AS ReviewedDate
    ,h2.DateChange AS FirstReviewedDate
    ,h.DateChange AS LastRevisedDate
FROM Scorecards s
INNER JOIN ScorecardTemplates t ON s.ScorecardTemplateID = t.ScorecardTemplateID
LEFT JOIN Aldavo v ON v.TrackNo = s.TrackingNumber
LEFT JOIN RHA r ON v.DemRHA_ID = r.RHA_ID
LEFT JOIN TeamMaster tm ON v.TranTeam = tm.Team
LEFT JOIN ScorecardHistory h
	ON s.ScorecardID = h.ScorecardID
LEFT JOIN ScorecardHistory h2
	ON s.ScorecardID = h.ScorecardID
LEFT JOIN AudioDataView a
	ON a.TrackingNumber = s.TrackingNumber
WHERE h.DateChange BETWEEN @StartDate
		AND @EndDate
	AND (
		@TeamId IS NULL
		OR v.TranTeam = @TeamId
		)
	AND h.DateChange IS NOT NULL
    AND h.ScorecardStateId = (SELECT TOP 1 ScorecardStateId FROM ScorecardHistory WHERE ScorecardHistory.ScorecardId = s.ScorecardID AND StateType = 2 ORDER BY DateChange DESC)
    AND h2.ScorecardStateId = (SELECT TOP 1 ScorecardStateId FROM ScorecardHistory WHERE ScorecardHistory.ScorecardId = s.ScorecardID AND StateType = 2 ORDER BY DateChange ASC)
	AND t.IsExcludedFromReports = 0
    AND s.ReferenceNumber IS NULL
    AND s.TrackingNumber IS NOT NULL
ORDER BY ReviewedDate"
                    : @"SELECT s.ScorecardID
	,t.[Name] AS ScorecardTemplateName
	,'' AS CallAudioUrl
	,v.TranDate AS RecordedDate
	,r.RHA_ID AS EnteredBy
    ,(SELECT CalcFullName2 FROM RHA WHERE RHA_ID = r.RHA_ID) AS EnteredByName
	,(SELECT CalcFullName2 FROM RHA WHERE RHA_ID = h.UserChanged) AS ReviewedBy
	,s.TrackingNumber AS TrackingNumber
	,s.PointsEarned
    ,s.[CalcScorecardPercent] AS [ScorecardPercent]
	,s.Comments
	,tm.[Description] AS [Group]
	,s.IsFlagged
	,a.DurationSeconds AS DurationSeconds
	,h.DateChange AS ReviewedDate
    ,h2.DateChange AS FirstReviewedDate
    ,h.DateChange AS LastRevisedDate
FROM Scorecards s
INNER JOIN ScorecardTemplates t ON s.ScorecardTemplateID = t.ScorecardTemplateID
LEFT JOIN Aldavo v ON v.TrackNo = s.TrackingNumber
LEFT JOIN RHA r ON v.DemRHA_ID = r.RHA_ID
LEFT JOIN TeamMaster tm ON v.TranTeam = tm.Team
LEFT JOIN ScorecardHistory h
	ON s.ScorecardID = h.ScorecardID
LEFT JOIN ScorecardHistory h2
	ON s.ScorecardID = h.ScorecardID
LEFT JOIN AudioDataView a
	ON a.TrackingNumber = s.TrackingNumber
WHERE h.DateChange BETWEEN @StartDate
		AND @EndDate
	AND v.DemRHA_ID = @UserId
	AND (
		@TeamId IS NULL
		OR v.TranTeam = @TeamId
		)
	AND h.DateChange IS NOT NULL
    AND h.ScorecardStateId = (SELECT TOP 1 ScorecardStateId FROM ScorecardHistory WHERE ScorecardHistory.ScorecardId = s.ScorecardID AND StateType = 2 ORDER BY DateChange DESC)
    AND h2.ScorecardStateId = (SELECT TOP 1 ScorecardStateId FROM ScorecardHistory WHERE ScorecardHistory.ScorecardId = s.ScorecardID AND StateType = 2 ORDER BY DateChange ASC)
	AND t.IsExcludedFromReports = 0
    AND s.ReferenceNumber IS NULL
    AND s.TrackingNumber IS NOT NULL
ORDER BY ReviewedDate";

                // A null teamId makes @TeamId IS NULL true, so the team filter is skipped. An
                // empty string is not NULL, so it is compared literally against TranTeam.
                return conn.Query<Survey>(sql, new { StartDate = startDate, EndDate = endDate, UserId = userId, TeamId = teamId, TenantId = tenantId}).ToList();
            }
        }

        /// <summary>
        /// The reviewer argument is bound to the procedure's UserId parameter, alongside the team,
        /// the date window and the tenant.
        /// </summary>
        public IEnumerable<ReviewerSurvey> GetReviewerSurveys(int tenantId, string team, string flagged, string scored, DateTime startDate, DateTime endDate, string reviewer)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<ReviewerSurvey>("Quality_Report_ReviewerDetail",
                    new { UserId = reviewer, StartDate = startDate, EndDate = endDate, TeamId = team, TenantId = tenantId },
                    commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Passes only the user and the date window. The rows map onto AuditScorecardData by column
        /// name.
        /// </summary>
        public List<AuditScorecardData> GetAuditScorecardsByUser(string userId, DateTime startDate, DateTime endDate)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<AuditScorecardData>("Quality_Report_AuditScorecards",
                    new { UserId = userId, StartDate = startDate, EndDate = endDate },
                    commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }


        /// <summary>
        /// The scorecard id is sent as a string, with no null branch. A null is sent as SQL NULL,
        /// and the procedure decides what that means.
        /// </summary>
        public List<TrendingAverageScoreForAllHospitalsResult> GetHospitalAverage(DateTime startDate, DateTime endDate, string scoreCardId)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                return conn.Query<TrendingAverageScoreForAllHospitalsResult>("Quality_Report_TrendingAverageHospital",
                                   new { StartDate = startDate, EndDate = endDate, ScoreCardId = scoreCardId },
                                   commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }



    }

    /// <summary>
    /// Dapper fills these settable properties from result columns with matching names. Renaming a
    /// property without aliasing the column in the procedure leaves that property at its default
    /// value.
    /// </summary>
    public class AuditScorecardData
    {
        public int AuditScorecardId { get; set; }
        public float AuditScore { get; set; }
        public DateTime DateAudited { get; set; }
        public int AuditedScorecardId { get; set; }
        public int AuditedScorecardTrackingNumber { get; set; }
        public string AuditorName { get; set; }
        public string AuditorUserId { get; set; }
        public string ReviewerName { get; set; }
    }
}
