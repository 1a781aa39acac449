/*
 * Reads a reporting data warehouse and returns report data as DataTables or single DataRows. Every
 * method builds a T-SQL string, opens a new SqlConnection from ConnectionString, runs it through
 * Dapper, and loads the reader into a fresh DataTable. Optional filters are added as text
 * fragments, while filter values travel as parameters. The constructor queries the database once
 * to set IsZeroIndexedTranTypes, and GetFaxCompletedCountByTime reads that flag to pick its pivot
 * column IDs. The notification and week-label helpers build pivot column lists in C#; these lists
 * must match the labels the SQL computes from TimeDim.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common;
using LandaRen.Core;
using Dapper;
using LandaRen.Core.Utilities;
using System.Diagnostics;

#endregion Using Directives

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    internal partial class ReportWarehouseDataAccess
    {
        /// <summary>
        /// Set by the constructor. When true, the transaction type IDs that
        /// GetFaxCompletedCountByTime pivots on are shifted down by one (8 and 7 instead of 9 and
        /// 8).
        /// </summary>
        public bool IsZeroIndexedTranTypes { get; set; }

        #region Constructor

        /// <summary>
        /// Construction needs a reachable database, because it runs a query. A connection or query
        /// failure is thrown from the constructor.
        /// </summary>
        public ReportWarehouseDataAccess(string connection)
        {
            // Assigned before the check below, which builds its connection from this property.
            ConnectionString = connection.SanitizeConnectionString();

            using (var con = new SqlConnection(ConnectionString))
            {
                // Uses the fully qualified [Reporting].[dbo] name, so the check does not depend on
                // the connection's default database. Most other queries here use unqualified table
                // names and resolve against that default.
                string query = @"IF EXISTS (SELECT 1 FROM [Reporting].[dbo].[TransactionTypeDim] WHERE TransactionTypeID = 0)
	SELECT 1
ELSE
	SELECT 0";
                // Dapper opens the closed connection for the query. Single() expects exactly one
                // row, and the IF/ELSE always returns one.
                IsZeroIndexedTranTypes = con.Query<bool>(query).Single();
            }
        }

        #endregion Constructor

        #region Public Properties

        public string ConnectionString { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns one row of fax counts with columns "00" to "23", one per hour of TimeDim.Hour,
        /// or null when the result has no rows. A pivot cell is NULL for an hour with no faxes,
        /// because SUM has no input rows there.
        /// </summary>
        public DataRow GetFaxCountsByHour(string faxSelection, DateTime start, DateTime end, string hospitalId, string teamId)
        {
            // A filter is appended only for a non-empty ID. Both IDs are still passed as
            // parameters; an unused one is ignored.
            var whereHospitalId = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
            var whereTeamId = string.IsNullOrEmpty(teamId) ? string.Empty : " and d.TeamCode=@TeamId";

            var whereFaxSelection = string.Empty;

            // Only the exact strings "Inbound" and "Outbound" narrow by direction. Any other
            // value, including null, counts both.
            if (faxSelection == "Inbound")
            {
                whereFaxSelection = " and f.IsReceived = 1";
            }
            else if (faxSelection == "Outbound")
            {
                whereFaxSelection = " and f.IsReceived = 0";
            }

            // The three fragments go into positions {0} {1} {2} after the date range. The date
            // bounds are inclusive at both ends, and the listed hospital codes are always
            // excluded.
            var query = string.Format(@"
SELECT [0] AS [00],
	[1] AS [01],
	[2] AS [02],
	[3] AS [03],
	[4] AS [04],
	[5] AS [05],
	[6] AS [06],
	[7] AS [07],
	[8] AS [08],
	[9] AS [09],
	[10] AS [10],
	[11] AS [11],
	[12] AS [12],
	[13] AS [13],
	[14] AS [14],
	[15] AS [15],
	[16] AS [16],
	[17] AS [17],
	[18] AS [18],
	[19] AS [19],
	[20] AS [20],
	[21] AS [21],
	[22] AS [22],
	[23] AS [23]
FROM (
	SELECT t.Hour,
		1 as TranCount
	FROM FaxFact f
	INNER JOIN TimeDim t
		ON f.TimeID = t.TimeID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.Date >= @BeginDate and t.Date <= @EndDate {0} {1} {2}
	) AS SourceTable
PIVOT(SUM(TranCount) FOR HOUR IN (
	[0],
	[1],
	[2],
	[3],
	[4],
	[5],
	[6],
	[7],
	[8],
	[9],
	[10],
	[11],
	[12],
	[13],
	[14],
	[15],
	[16],
	[17],
	[18],
	[19],
	[20],
	[21],
	[22],
	[23]
			)) AS PivotTable
", whereHospitalId, whereTeamId, whereFaxSelection);

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var queryResults = connection.ExecuteReader(query, new { BeginDate = start, EndDate = end, HospitalId = hospitalId, TeamId = teamId }))
                {
                    var dt = new DataTable();
                    dt.Load(queryResults);

                    // Only the first row is returned, because the pivot has no grouping column
                    // besides the hour.
                    return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                }
            }
        }

        /// <summary>
        /// Same shape and filters as GetFaxCountsByHour, pivoted on TimeDim.DayOfWeek into columns
        /// named "1" to "6" then "0". The listed order puts day value 0 last in the row.
        /// </summary>
        public DataRow GetFaxCountsByDay(string faxSelection, DateTime start, DateTime end, string hospitalId, string teamId)
        {
            var whereHospitalId = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
            var whereTeamId = string.IsNullOrEmpty(teamId) ? string.Empty : " and d.TeamCode=@TeamId";

            var whereFaxSelection = string.Empty;

            if (faxSelection == "Inbound")
            {
                whereFaxSelection = " and f.IsReceived = 1";
            }
            else if (faxSelection == "Outbound")
            {
                whereFaxSelection = " and f.IsReceived = 0";
            }

            var query = string.Format(@"
SELECT 
	[1],
	[2],
	[3],
	[4],
	[5],
	[6],
	[0]
FROM (
	SELECT t.DayOfWeek,
		1 as TranCount
	FROM FaxFact f
	INNER JOIN TimeDim t
		ON f.TimeID = t.TimeID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.Date >= @BeginDate and t.Date <= @EndDate {0} {1} {2}
	) AS SourceTable
PIVOT(SUM(TranCount) FOR DayOfWeek IN (
	[1],
	[2],
	[3],
	[4],
	[5],
	[6],
	[0]
			)) AS PivotTable
", whereHospitalId, whereTeamId, whereFaxSelection);

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var queryResults = connection.ExecuteReader(query, new { BeginDate = start, EndDate = end, HospitalId = hospitalId, TeamId = teamId }))
                {
                    var dt = new DataTable();
                    dt.Load(queryResults);

                    // Returns null when the result has no rows, as the hourly version does.
                    return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                }
            }
        }

        /// <summary>
        /// Returns one row per team description, with two values. The first is the count of
        /// transactions whose type is tranTypeTwo. The second is the same count restricted to
        /// Aldavo rows with Status 'FC-DONE' and Complete 'Y'.
        /// </summary>
        public DataTable GetFaxCompletedCountByTime(DateTime start, DateTime end, string hospitalId)
        {
            var whereHospitalId = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
            // For example, with IsZeroIndexedTranTypes false, the first pivot gets columns [9],[8]
            // and both result columns read [9]. With the flag true, it becomes [8],[7] and [8].
            var tranTypeOne = "[9],[8]";
            var tranTypeTwo = "[9]";
            if (IsZeroIndexedTranTypes)
            {
                tranTypeOne = "[8],[7]";
                tranTypeTwo = "[8]";
            }

            // The two pivots are inner-joined on Team, so a team appears only if it has rows in
            // both sets. COUNT in a PIVOT gives 0 rather than NULL for a type with no rows. The
            // date range is inclusive at both ends.
            var query = @"
SELECT
	FirstSet.Team,
	FirstSet.[Total Fax Inbound],
	SecondSet.[Fax Inbound Completed]
FROM
(

	SELECT TeamDescription AS [Team],
	" + tranTypeTwo + @" AS [Total Fax Inbound]
FROM (
	SELECT tt.transactiontypeid,
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.Aldavo v
        ON f.TrackingNumber = v.TrackNo
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.[Date] >= @BeginDate AND t.[Date] <= @EndDate " + whereHospitalId + @"
	) AS SourceTable
pivot(COUNT(TranCount) FOR transactiontypeid IN (
			" + tranTypeOne + @"
			)) AS PivotTable
) as FirstSet
inner join
(
	SELECT TeamDescription AS [Team],
	" + tranTypeTwo + @" AS [Fax Inbound Completed]
FROM (
	SELECT tt.transactiontypeid,
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.Aldavo v
        ON f.TrackingNumber = v.TrackNo
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE v.Status = 'FC-DONE' and v.Complete = 'Y' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.[Date] >= @BeginDate AND t.[Date] <= @EndDate " + whereHospitalId + @"
	) AS SourceTable
pivot(COUNT(TranCount) FOR transactiontypeid IN (
			" + tranTypeTwo + @"
			)) AS PivotTable
) as SecondSet
ON FirstSet.Team = SecondSet.Team
ORDER BY Team
";

            using (var connection = new SqlConnection(ConnectionString))
            {
                // HospitalId is bound only when the fragment added above references it.
                using (var queryResults = connection.ExecuteReader(query, new { BeginDate = start, EndDate = end, HospitalId = hospitalId }))
                {
                    var dt = new DataTable();
                    dt.Load(queryResults);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Lists every transaction type ID with its application name, sorted by name. It uses the
        /// fully qualified table, like the constructor.
        /// </summary>
        public DataTable GetProductList()
        {
            var query = "SELECT [TransactionTypeID], [ApplicationName] FROM [Reporting].[dbo].[TransactionTypeDim] ORDER BY [ApplicationName]";

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var queryResults = connection.ExecuteReader(query))
                {
                    var dt = new DataTable();
                    dt.Load(queryResults);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Week numbers come from the "no" culture's calendar, using its week rule and first
        /// weekday. The numbering is therefore fixed and does not follow the machine's culture.
        /// Both week-label builders rely on this to produce the same labels.
        /// </summary>
        private int GetWeekOfYear(DateTime date)
        {
            var ci = System.Globalization.CultureInfo.CreateSpecificCulture("no");
            var cal = ci.Calendar;
            var justWeek = cal.GetWeekOfYear(date, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);

            return justWeek;
        }

        /// <summary>
        /// The weekly loops step seven days from beginDate, so endDate's own week gets no label when
        /// endDate falls on an earlier weekday than beginDate. This adds it, once.
        /// </summary>
        private void AddEndDateWeek(List<string> weeks, DateTime beginDate, DateTime endDate)
        {
            var endWeek = GetWeekOfYear(endDate) + "-" + endDate.Year;
            // Example: beginDate is a Wednesday and endDate the Monday twelve days later. The loop
            // labels the two Wednesdays, and the next step passes endDate, so this adds the
            // Monday's label. Contains prevents a duplicate when the loop already covered that
            // week.
            if (beginDate <= endDate && !weeks.Contains(endWeek))
                weeks.Add(endWeek);
        }
        /// <summary>
        /// Lists recorded calls for one team, with times formatted as hh:mm:ss text. Voice types 2
        /// and 3 are used by default, or 2 through 6 when isAllVoiceTypes is set. The start date is
        /// inclusive and the end date exclusive.
        /// </summary>
        internal DataTable GetCallDurationAndLengths(bool isAllVoiceTypes, string teamId, DateTime start, DateTime end)
        {
            // These are fixed literals placed straight into the IN list; no caller text reaches
            // the SQL here.
            string transactionTypeFilter = isAllVoiceTypes ? "2,3,4,5,6" : "2,3";
            // DATEADD from 0 followed by CONVERT style 108 keeps only the time-of-day part. For
            // example, 3725 seconds becomes 01:02:05. A NULL duration becomes an empty string.
            // Hold time is CallDuration minus CallRecordingLength, formatted the same way.
            string query = $@"
SELECT f.TrackingNumber
	,t.DATE as [Transaction Date]
	,u.LastName + ', ' + u.FirstName AS [Name]
	,IsNull(CONVERT(CHAR(8), DATEADD(second, f.CallDuration, 0), 108), '') AS CallDuration
	,IsNull(CONVERT(CHAR(8), DATEADD(second, f.CallRecordingLength, 0), 108), '') AS RecordingLength
	,IsNull(CONVERT(CHAR(8), DATEADD(second, f.CallDuration - f.CallRecordingLength, 0), 108), '') AS CallHoldTime
FROM Reporting.dbo.RecordingFact f
INNER JOIN Reporting.dbo.TimeDim t ON f.TimeID = t.TimeID
LEFT JOIN Reporting.dbo.UserDim u ON f.UserID = u.UserID
LEFT JOIN Reporting.dbo.TeamDim td ON f.TeamID = td.TeamID
WHERE f.TransactionTypeID IN ({transactionTypeFilter})
	AND td.TeamCode = @TeamID
    AND t.Date >= @BeginDate
    AND t.Date < @EndDate
ORDER BY u.LastName
	,u.FirstName
    , f.TrackingNumber
";
            using (var connection = new SqlConnection(ConnectionString))
            {
                // The team condition on the left-joined TeamDim drops rows that have no team. The
                // 360 is Dapper's command timeout in seconds.
                using (var reader = connection.ExecuteReader(query, new { BeginDate = start, EndDate = end, TeamID = teamId }, null, 360, CommandType.Text))
                {
                    var table = new DataTable();
                    table.Load(reader);

                    return table;
                }
            }
        }

        /// <summary>
        /// A hospitalId of "-1" selects the all-hospitals stored procedure without a HospitalId
        /// parameter. Any other value is passed to the per-hospital procedure.
        /// </summary>
        internal DataTable GetManagersProductivityReport(string hospitalId, DateTime start, DateTime end)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    if (hospitalId == "-1")
                    {
                        using (var reader = connection.ExecuteReader("Reports_ManagerProductivityAll", new { BeginDate = start, EndDate = end }, null, 360, CommandType.StoredProcedure))
                        {
                            var table = new DataTable();
                            table.Load(reader);

                            return table;
                        }
                    }

                    using (var reader = connection.ExecuteReader("Reports_ManagerProductivity", new { BeginDate = start, EndDate = end, HospitalId = hospitalId }, null, 360, CommandType.StoredProcedure))
                    {
                        var table = new DataTable();
                        table.Load(reader);

                        return table;
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ApplicationEnum.Tracker, "ReportDataWarehouseDataAccess.GetManagersProductivityReport", "Error running manager productivity report", ex, TraceEventType.Error);
                    return new DataTable();
                }
            }
        }

        /// <summary>
        /// timeFrame below 365 is a count of days back from the server's current time. The values
        /// 10000 and 20000 select the quarter windows set below. An empty teamId leaves all teams
        /// in.
        /// </summary>
        internal DataTable GetTransactionCallDurations(string teamId, int timeFrame)
        {
            var whereTeamClause = string.Empty;
            if (!string.IsNullOrEmpty(teamId))
            {
                whereTeamClause = " AND r.TranTeam=@TeamId";
            }

            var timeframeWhereClause = string.Empty;
            DateTime? timeframeStart = null, timeframeEnd = null;
            // With 10000, rows run from the start of the current quarter up to, but not including,
            // its end.
            if (timeFrame == 10000)
            {
                // The dates are passed as parameters, so the server never parses date text.
                timeframeWhereClause = "r.TranDate >= @TimeframeStart and r.TranDate < @TimeframeEnd";
                timeframeStart = DateUtilities.GetStartOfCurrentQuarter();
                timeframeEnd = DateUtilities.GetEndOfCurrentQuarter();
            }
            else if (timeFrame == 20000)
            {
                // With 20000, the window starts three months before the current quarter's start
                // and ends, exclusively, at the start of that quarter's first day.
                timeframeWhereClause = "r.TranDate >= @TimeframeStart and r.TranDate < @TimeframeEnd";
                timeframeStart = DateUtilities.GetStartOfCurrentQuarter().AddMonths(-3);
                timeframeEnd = DateUtilities.GetStartOfDay(DateUtilities.GetStartOfCurrentQuarter());
            }

            // Values below 365 are formatted straight into DATEADD as an integer. Larger values
            // use the quarter clause with bound dates. READ UNCOMMITTED lets the query read
            // without waiting on writers' locks, at the cost of possibly seeing uncommitted rows.
            // DISTINCT collapses rows repeated by the one-to-many joins.
            string query = timeFrame < 365
                ? $@"
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
BEGIN TRANSACTION
SELECT DISTINCT
	r.TrackNo as [Tracking Number], 
	p.PatientNo as [Patient Number],
	p.[MRN],
	p.[AccountNumber] as [Account Number],
	p.[AdmitDate] as [Admitted],
	p.[FullName] AS [Patient Name],
	p.[DOB] as [Patient DOB],
	p.[InsCompName] as [Payer],
	c.Dnis as [DNIS],
	vc.TranDate as [Input],
	tt.Description as [Team],
	RHA.LastName + ', ' + RHA.FirstName AS [Entered By],
	CASE 
		WHEN vc.TranType = 'AV' THEN 'On-Demand'
		WHEN vc.TranType = 'CCM' THEN 'Auto-Record'
		WHEN vc.TranType = 'CCD' THEN 'Auto-Record'
		WHEN vc.TranType = 'SC' THEN 'VoiCentral'
		WHEN vc.TranType = 'MC' THEN 'Anywhere'
		ELSE vc.TranType
	END AS [Call Type],
	COALESCE(A.RecordingLength, DATEDIFF(ss, C.RecordingStart, C.RecordingEnd), (SELECT SUM([Length]) FROM VCSegments WHERE TrackNo = r.TrackNo), 0) AS [Call Duration]
	FROM Aldavo.dbo.Aldavo AS r
		LEFT JOIN Aldavo.dbo.PatientDataView AS p 
			ON r.TrackNo = p.TrackNo
		INNER JOIN Aldavo.dbo.VCTCommonData AS vc 
			ON r.TrackNo = vc.TrackNo AND vc.TranType IN ('MC','AV','CCM','CCD','SC')
		INNER JOIN Aldavo.dbo.RHA AS RHA 
		  ON vc.DemRHA_ID = RHA.RHA_ID 
		LEFT JOIN Aldavo.dbo.TransactionStatus TS
			ON TS.TrackingNumber = r.TrackNo
		LEFT JOIN Aldavo.dbo.AV_Items A
			ON vc.TrackNo = A.TrackNo
		LEFT JOIN Aldavo.dbo.CallCopyQueue C
			ON vc.TrackNo = C.TrackingNumber
		LEFT JOIN Aldavo.dbo.TeamMaster tt
			ON r.TranTeam = tt.Team
	WHERE r.TranDate >= DATEADD(day, -{timeFrame}, getdate()) and vc.TranType IN ('AV', 'CCM', 'CCD', 'MC') AND vc.Status <> 'ABORTED' AND r.IsHidden = 0 {whereTeamClause}
ORDER BY vc.TranDate DESC
COMMIT TRANSACTION
"
                : $@"
    SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
    BEGIN TRANSACTION
    SELECT DISTINCT
	    r.TrackNo as [Tracking Number], 
	    p.PatientNo as [Patient Number],
	    p.[MRN],
	    p.[AccountNumber] as [Account Number],
	    p.[AdmitDate] as [Admitted],
	    p.[FullName] AS [Patient Name],
	    p.[DOB] as [Patient DOB],
	    p.[InsCompName] as [Payer],
	    c.Dnis as [DNIS],
	    vc.TranDate as [Input],
	    tt.Description as [Team],
	    RHA.LastName + ', ' + RHA.FirstName AS [Entered By],
	    CASE 
		    WHEN vc.TranType = 'AV' THEN 'On-Demand'
		    WHEN vc.TranType = 'CCM' THEN 'Auto-Record'
		    WHEN vc.TranType = 'CCD' THEN 'Auto-Record'
		    WHEN vc.TranType = 'SC' THEN 'VoiCentral'
		    WHEN vc.TranType = 'MC' THEN 'Anywhere'
		    ELSE vc.TranType
	    END AS [Call Type],
	    COALESCE(A.RecordingLength, DATEDIFF(ss, C.RecordingStart, C.RecordingEnd), (SELECT SUM([Length]) FROM VCSegments WHERE TrackNo = r.TrackNo), 0) AS [Call Duration]
	    FROM Aldavo.dbo.Aldavo AS r
		    LEFT JOIN Aldavo.dbo.PatientDataView AS p 
			    ON r.TrackNo = p.TrackNo
		    INNER JOIN Aldavo.dbo.VCTCommonData AS vc 
			    ON r.TrackNo = vc.TrackNo AND vc.TranType IN ('MC','AV','CCM','CCD','SC')
		    INNER JOIN Aldavo.dbo.RHA AS RHA 
		      ON vc.DemRHA_ID = RHA.RHA_ID 
		    LEFT JOIN Aldavo.dbo.TransactionStatus TS
			    ON TS.TrackingNumber = r.TrackNo
		    LEFT JOIN Aldavo.dbo.AV_Items A
			    ON vc.TrackNo = A.TrackNo
		    LEFT JOIN Aldavo.dbo.CallCopyQueue C
			    ON vc.TrackNo = C.TrackingNumber
		    LEFT JOIN Aldavo.dbo.TeamMaster tt
			    ON r.TranTeam = tt.Team
	    WHERE {timeframeWhereClause} and vc.TranType IN ('AV', 'CCM', 'CCD', 'MC') AND vc.Status <> 'ABORTED' AND r.IsHidden = 0 {whereTeamClause}
    ORDER BY vc.TranDate DESC
    COMMIT TRANSACTION
";


            using (var connection = new SqlConnection(ConnectionString))
            {
                // The window dates stay null unless a quarter value was chosen, and Dapper then
                // sends them as database nulls. This is harmless in the days branch, which does
                // not reference them.
                using (var reader = connection.ExecuteReader(query, new { TeamId = teamId, TimeframeStart = timeframeStart, TimeframeEnd = timeframeEnd }, commandType: CommandType.Text, commandTimeout: 360))
                {
                    var table = new DataTable();
                    table.Load(reader);

                    return table;
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact slice name. An unrecognised name, including null, returns an
        /// empty table instead of throwing.
        /// </summary>
        public DataTable GetUserNotificationSentCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetUserNotificationSentCountsByDay(beginDate, endDate);
                case "Weeks":
                    return GetUserNotificationSentCountsByWeeks(beginDate, endDate);
                case "Months":
                    return GetUserNotificationSentCountsByMonths(beginDate, endDate);
                case "Years":
                    return GetUserNotificationSentCountsByYears(beginDate, endDate);
                default:
                    return new DataTable();
            }
        }

        /// <summary>
        /// Makes one pivot column per calendar day from beginDate through endDate inclusive. Each
        /// cell counts the notifications a user sent that day.
        /// </summary>
        private DataTable GetUserNotificationSentCountsByDay(DateTime beginDate, DateTime endDate)
        {
            var dates = new List<string>();

            for (DateTime current = beginDate; current <= endDate; current = current.AddDays(1))
            {
                // Months and days are not zero-padded, and the SQL CASTs produce the same unpadded
                // form. The invariant culture keeps the separators as slashes, so the labels
                // match.
                dates.Add(current.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }

            // string.Join with "],[" inside the outer brackets yields [label1],[label2]. COUNT
            // gives 0 for a day with no notifications.
            var query = string.Format(@"
SELECT LastName, FirstName, Team,
	[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS NotifyCount,
		u.FirstName,
		u.LastName,
		team.[Description] as Team
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN UserDim u
		ON f.UserID_Sender = u.UserID
	INNER JOIN Aldavo.dbo.RHA r
		ON u.RhaID = r.RHA_ID
	INNER JOIN Aldavo.dbo.TeamMaster team
		ON r.HomeTeam = team.Team
	where r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", dates.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate }, null, 360, CommandType.Text))
                {
                    var table = new DataTable();
                    table.Load(reader);

                    return table;
                }
            }
        }

        /// <summary>
        /// Makes one pivot column per week label, "week-year", stepping seven days from beginDate.
        /// The SQL side builds its labels from TimeDim.WeekOfYear and TimeDim.Year. The counts line
        /// up only where TimeDim numbers weeks the same way as GetWeekOfYear.
        /// </summary>
        private DataTable GetUserNotificationSentCountsByWeeks(DateTime beginDate, DateTime endDate)
        {
            var dates = new List<string>();

            for (DateTime current = beginDate; current <= endDate; current = current.AddDays(7))
            {
                dates.Add(GetWeekOfYear(current).ToString() + "-" + current.Year.ToString());
            }
            // The seven-day steps can skip endDate's week, so it is added here when it is missing.
            AddEndDateWeek(dates, beginDate, endDate);

            // The filters and ordering are the same as the daily version; only the pivot label
            // differs.
            var query = string.Format(@"
SELECT LastName, FirstName, Team,
	[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS NotifyCount,
		u.FirstName,
		u.LastName,
		team.[Description] as Team
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN UserDim u
		ON f.UserID_Sender = u.UserID
	INNER JOIN Aldavo.dbo.RHA r
		ON u.RhaID = r.RHA_ID
	INNER JOIN Aldavo.dbo.TeamMaster team
		ON r.HomeTeam = team.Team
	where r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", dates.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate }, null, 360, CommandType.Text))
                {
                    var table = new DataTable();
                    table.Load(reader);

                    return table;
                }
            }
        }
        #endregion Public Methods
    }

}
