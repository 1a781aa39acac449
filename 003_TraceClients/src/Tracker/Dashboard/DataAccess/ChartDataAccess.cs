/*
 * Reads dashboard chart data and headline counters from a SQL Server reporting star schema, and
 * stores and loads each user's dashboard settings as JSON. Each public method opens its own
 * connection through GetOpenConnection, runs one Dapper query or stored procedure, and disposes
 * the connection before returning. The only state shared between calls is ConnectionString, which
 * the constructor chooses. Most chart queries build a recursive CTE of x-axis buckets (hours, days
 * of month, months or dates) and then left join or cross apply the fact tables, so buckets with no
 * data still come back, mostly with a zero count. Result columns are aliased to the property names
 * of the point types, such as x and y for ChartDataPoint, because Dapper maps by column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using System.Data.SqlClient;
using LandaRen.Core.Entities;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Dashboard.DataAccess
{
    /// <summary>
    /// Holds only a connection string and keeps no connection open between calls.
    /// </summary>
    public class ChartDataAccess
    {
        public ChartDataAccess(string databaseToUse = "Reporting")
        {
            var server = new Server();
            // Any value other than "Reporting" selects the aldavo database, so a misspelt name
            // quietly connects to the aldavo database instead of failing.
            ConnectionString = (databaseToUse == "Reporting" ? server.ReportingDB : server.AldavoDb).SanitizeConnectionString();
        }

        /// <summary>
        /// Public and settable, so a caller can repoint an instance after construction; every later
        /// GetOpenConnection call reads the current value.
        /// </summary>
        public string ConnectionString { get; set; }

        public void SaveDashboardSettings(string username, string json)
        {
            using (var connection = GetOpenConnection())
            {
                connection.Execute("SaveDashboardSettings", new {username, json}, null, null, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// FirstOrDefault gives the Json of the first matching row, or null when the user has no
        /// saved settings.
        /// </summary>
        public string GetDashboardSettings(string username)
        {
            using (var connection = GetOpenConnection())
            {
                return
                    connection.Query<string>(
                        @"SELECT Json FROM DashboardSettings WHERE Username = @username",
                        new {username},
                        null, true, null, System.Data.CommandType.Text).FirstOrDefault();
            }
        }

        /// <summary>
        /// The CTE yields hours 1 to 24, and CROSS APPLY over an ungrouped COUNT returns one row
        /// per hour, so the result has 24 points with zeros included. COUNT(f.patientcount) counts
        /// only rows whose patientcount is not null. The 30-day window is measured against the
        /// database server's clock (getdate). MAXRECURSION 0 removes SQL Server's default limit of
        /// 100 recursion levels.
        /// </summary>
        public List<ChartDataPoint> GetIndexedFaxesByHourLast30()
        {
            using (var connection = GetOpenConnection())
            {
                return connection.Query<ChartDataPoint>(
                    @"DECLARE @starthour int, @endhour int
                    SET @starthour = 1
                    SET @endhour = 24

                    ;With HourTable (Hour)
                    AS
                    (
                    SELECT @starthour
                    union all
                    SELECT Hour+1
                    FROM HourTable
                    WHERE Hour+1<=@endhour
                    )

                    SELECT dt.Hour as x, t1.Indexed as y
                    FROM HourTable dt
                    CROSS APPLY(
	                    select count(f.patientcount) as indexed
	                    from TransactionFact f
	                    join TimeDim t on f.TimeID = t.TimeID
	                    where t.Date between DATEADD(day, -30, getdate()) and getdate()
	                    and t.hour=dt.hour
                        and TransactionTypeID in (9,8,7)
                    )t1
                     OPTION  (MAXRECURSION 0) 
                ", commandType:System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Same 24-bucket shape as GetIndexedFaxesByHourLast30, but it counts non-null
        /// TrackingNumber values for transaction type 9 only.
        /// </summary>
        public List<ChartDataPoint> GetInboundFaxesByHourLast30()
        {
            using (var connection = GetOpenConnection())
            {
                return connection.Query<ChartDataPoint>(
                    @"DECLARE @starthour int, @endhour int
                    SET @starthour = 1
                    SET @endhour = 24

                    ;With HourTable (Hour)
                    AS
                    (
                    SELECT @starthour
                    union all
                    SELECT Hour+1
                    FROM HourTable
                    WHERE Hour+1<=@endhour
                    )

                    SELECT dt.Hour as x, t1.Inbound as y
                    FROM HourTable dt
                    CROSS APPLY(
	                    select count(f.TrackingNumber) as Inbound
	                    from TransactionFact f
	                    join TimeDim t on f.TimeID = t.TimeID
	                    where t.Date between DATEADD(day, -30, getdate()) and getdate()
	                    and t.hour=dt.hour
	                    and TransactionTypeID in (9)
                    )t1
                        OPTION  (MAXRECURSION 0) 
                ", commandType: System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Same 24-bucket shape as GetInboundFaxesByHourLast30, restricted to transaction type 7.
        /// </summary>
        public List<ChartDataPoint> GetOutboundFaxesByHourLast30()
        {
            using (var connection = GetOpenConnection())
            {
                return connection.Query<ChartDataPoint>(
                    @"DECLARE @starthour int, @endhour int
                    SET @starthour = 1
                    SET @endhour = 24

                    ;With HourTable (Hour)
                    AS
                    (
                    SELECT @starthour
                    union all
                    SELECT Hour+1
                    FROM HourTable
                    WHERE Hour+1<=@endhour
                    )

                    SELECT dt.Hour as x, t1.Outbound as y
                    FROM HourTable dt
                    CROSS APPLY(
	                    select count(f.TrackingNumber) as Outbound
	                    from TransactionFact f
	                    join TimeDim t on f.TimeID = t.TimeID
	                    where t.Date between DATEADD(day, -30, getdate()) and getdate()
	                    and t.hour=dt.hour
	                    and TransactionTypeID in (7)
                    )t1
                        OPTION  (MAXRECURSION 0) 
                ", commandType: System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Buckets are days of month 1 to 31. y is the count, and x is the earliest Date found for
        /// that day. For a day with no matching rows, the count is 0 and MIN returns null, so x
        /// comes back null.
        /// </summary>
        public List<ChartDataPoint> GetVoiceTransactionsByDate()
        {
            using (var connection = GetOpenConnection())
            {
                return connection.Query<ChartDataPoint>(
                    @"DECLARE @startday int, @endday int
                SET @startday = 1
                SET @endday = 31

                ;With DayTable (Day)
                AS
                (
                SELECT @startday
                union all
                SELECT Day+1
                FROM DayTable
                WHERE Day+1<=@endday
                )

                SELECT dt.Day, t1.Outbound as y, dayz as x
                FROM DayTable dt
                CROSS APPLY(
	                select count(f.TrackingNumber) as Outbound, min(t.Date) as dayz
	                from TransactionFact f
	                join TimeDim t on f.TimeID = t.TimeID
	                where t.Date between '10/1/2014' and '10/31/2014'
	                and t.Day=dt.Day
	                and TransactionTypeID in (2,3,4,5,6)
                )t1
                    OPTION  (MAXRECURSION 0) 
                ", commandType:System.Data.CommandType.Text).ToList();
            }
        }
/// <summary>
/// The date CTE runs from 30 days before today to today, both cast to date, which gives 31 rows and
/// stays under the default recursion limit without a hint. Grouping by date and UserID gives one
/// row per user per date, and MIN picks a single display name for each group. A date with no
/// matching facts, including a weekend date excluded by IsWeekday, still yields one row with count
/// 0 and a null UserName, because the left joins leave f and ud null.
/// </summary>
public List<VoiceDataPoint> GetVoiceVolumeByDay(string teamId)
{
    using(var connection = GetOpenConnection())
    {
        return connection.Query<VoiceDataPoint>(@"DECLARE @start date, @end date
SET @start = DATEADD(day, -30, getdate())
SET @end = getdate()

;With DimensionTable (dimension)
AS
(
SELECT @start
union all
SELECT DATEADD(day, 1, dimension)
FROM DimensionTable
WHERE DATEADD(day, 1, dimension)<=@end
)

select count(f.TrackingNumber) as TrackingNumberCount, dt.dimension as Date, min(ud.FirstName + ' ' + ud.LastName) as UserName
                    from DimensionTable dt
					left join TimeDim t on cast(t.Date as date)=dt.dimension and t.IsWeekday = 1 and t.Date between @start and DATEADD(day, 1, @end)
                    left join TransactionFact f on f.TimeID = t.TimeID and f.TransactionTypeID in (2,3,4,5,6) and f.TeamID = @teamId
					left join UserDim ud on f.UserId=ud.UserID
                    group by dt.dimension, f.UserID
                    order by dt.dimension, min(ud.lastname)

                ", new { teamId }, commandType: System.Data.CommandType.Text).ToList();
}
}

        public List<ChartDataPoint> GetTotalVoiceRecordCountByDay(string teamId, DateTime startDate, DateTime endDate)
        {
            using (var connection = GetOpenConnection())
            {
                var sql = @"DECLARE @start date, @end date
					SET @start = @startDate
					SET @end = @endDate

					;With DimensionTable (dimension)
					AS
					(
					SELECT @start
					union all
					SELECT DATEADD(day, 1, dimension)
					FROM DimensionTable
					WHERE DATEADD(day, 1, dimension)<=@end
					)

					select count(f.TrackingNumber) as y, dt.dimension as x
						from DimensionTable dt 					
						left join TimeDim t on cast(t.Date as date)=dt.dimension and t.IsWeekday = 1 and t.Date between @startDate and @endDate
						left join TransactionFact f on f.TimeID = t.TimeID and f.TransactionTypeID in (2,3,4,5,6)";
                // A null teamId leaves out the team condition, so every team is counted. When it
                // is added, the condition joins the TransactionFact ON clause, so it filters facts
                // rather than dates, and every date still appears.
                if (teamId != null)
                {
                    sql += "and f.TeamID = @teamId";
                }

                // MAXRECURSION 0 lets the date CTE run past 100 recursion levels; without it, a
                // range longer than 101 days would stop the query with a recursion error.
                sql += @"
                    group by dt.dimension
                    order by dt.dimension
                    OPTION  (MAXRECURSION 0)";
                return connection.Query<ChartDataPoint>(sql, new { startDate, endDate, teamId }, null, 
                    true, null, System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// The inner query yields one row per date and user. The outer COUNT(u) then counts
        /// distinct users per date, skipping the null UserID produced by empty dates. For example,
        /// a date with three rows from user A and two from user B gives two inner rows and y = 2,
        /// and a date with no facts gives y = 0.
        /// </summary>
        public List<ChartDataPoint> GetTotalRecorderCountByDay(string teamId, DateTime startDate, DateTime endDate)
        {
            using (var connection = GetOpenConnection())
            {
                var sql = @"DECLARE @start date, @end date
					SET @start = @startDate
					SET @end = @endDate

					;With DimensionTable (dimension)
					AS
					(
					SELECT @start
					union all
					SELECT DATEADD(day, 1, dimension)
					FROM DimensionTable
					WHERE DATEADD(day, 1, dimension)<=@end
					)
					select count(u) as y, x
											from (
											select count(1) as n, f.UserID as u, dt.dimension as x
											from DimensionTable dt
											left join TimeDim t on cast(t.Date as date)=dt.dimension and t.IsWeekday = 1 and t.Date between @startDate and @endDate
											left join TransactionFact f on f.TimeID = t.TimeID and f.TransactionTypeID in (2,3,4,5,6)";
                // The team condition is left out only when teamId is the literal string "null"; a
                // C# null teamId still gets the condition added.
                if (teamId != "null")
                {
                    sql += "and f.TeamID = @teamId";
                }
                sql += @" left join UserDim ud on f.UserId=ud.UserID
                    group by dt.dimension, f.UserID
                    ) z 
                    group by x
                    order by x
                    OPTION  (MAXRECURSION 0)";
                return connection.Query<ChartDataPoint>(sql, new { startDate, endDate, teamId }, null, 
                    true, null, System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// The inner query counts recordings per TimeDim Day and Hour within the range for the
        /// team. The outer query averages those counts across days for each hour from 1 to 24. AVG
        /// over integer counts uses integer division in SQL Server, so counts of 3 and 4 give 3.
        /// ISNULL turns hours with no recordings into 0.
        /// </summary>
        public List<ChartDataPoint> GetVoiceVolumePerHour(string teamId, DateTime startDate, DateTime endDate)
        {
            using (var connection = GetOpenConnection())
            {
                return connection.Query<ChartDataPoint>(@"
DECLARE @start int, @end int
SET @start = 1
SET @end = 24

;With DimensionTable (dimension)
AS
(
SELECT @start
union all
SELECT dimension+1
FROM DimensionTable
WHERE dimension+1<=@end
)

                   SELECT dt.dimension as x, ISNULL(AVG(s.Total),0) as y
                    FROM DimensionTable dt
					left join (
	                    SELECT td.[Hour], td.[Day], COUNT(1) as Total
						FROM RecordingFact rf
						INNER JOIN TransactionFact tf ON rf.TrackingNumber = tf.TrackingNumber
						INNER JOIN TimeDim td ON rf.TimeID = td.TimeID
						WHERE td.[Date] BETWEEN @startDate AND @endDate
						and rf.TeamID = @teamId
						GROUP BY td.[Day], td.[Hour]
                    ) s on s.Hour=dt.dimension
                    GROUP BY dt.dimension
                    ", new { startDate, endDate, teamId }, commandType: System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// There are twelve month buckets, and each is joined to the TimeDim rows in range that
        /// have that month number. Grouping by Year and month splits a range that spans two years
        /// into separate rows per year. A month with no TimeDim rows in range yields one row with a
        /// null Year, TotalRecordings 0 and null duration figures. Only recordings below the fixed
        /// CallDuration cutoff and belonging to the given team are included.
        /// </summary>
        public List<AvgMinMaxDataPoint> GetAvgMinMaxRecordingDurationByMonth(string teamId, DateTime startDate, DateTime endDate)
        {
            using(var connection = GetOpenConnection())
            {
                return connection.Query<AvgMinMaxDataPoint>(@"
DECLARE @start int, @end int
SET @start = 1
SET @end = 12

;With DimensionTable (dimension)
AS
(
SELECT @start
union all
SELECT dimension+1
FROM DimensionTable
WHERE dimension+1<=@end
)

SELECT COUNT(rf.TimeID) TotalRecordings, AVG(rf.CallDuration) Average, MIN(rf.CallDuration) Minimum, MAX(rf.CallDuration) Maximum, dt.dimension as Month, td.[Year]
                    from DimensionTable dt 
					left JOIN TimeDim td ON dt.dimension=td.Month AND td.[Date] BETWEEN @startDate AND @endDate
                    left join RecordingFact rf ON rf.TimeID = td.TimeID AND rf.CallDuration < 1271310319 and rf.TeamID = @teamId
                    GROUP BY td.[Year], dt.dimension
                    ORDER BY td.[Year], dt.dimension
                    ", new { startDate, endDate, teamId }, commandType: System.Data.CommandType.Text).ToList();
            }
        }

        public List<FaxInOutDataPoint> GetFaxInOutCountForTeamByDay(string teamId, DateTime startDate, DateTime endDate)
{
    using (var connection = GetOpenConnection())
    {
                var sql = @"DECLARE @start date, @end date
					SET @start = @startDate
					SET @end = @endDate

					;With DimensionTable (dimension)
					AS
					(
					SELECT @start
					union all
					SELECT DATEADD(day, 1, dimension)
					FROM DimensionTable
					WHERE DATEADD(day, 1, dimension)<=@end
					)

					select count(f.TrackingNumber) as FaxTotal, sum(case when f.IsReceived=1 THEN 1 ELSE 0 END) AS FaxIn, sum(case when f.IsReceived=0 THEN 1 ELSE 0 END) AS FaxOut, dt.dimension as Date
										from DimensionTable dt
										left join TimeDim t on cast(t.Date as date)=dt.dimension and t.Date between @start and @end
										left join FaxFact f on f.TimeID = t.TimeID ";
                // A null teamId counts faxes from every team; otherwise the condition is appended
                // to the FaxFact ON clause, so empty dates are kept.
                if (teamId != null)
                {
                    sql += "and f.TeamID = @teamId";
                }
                sql += @" group by dt.dimension
						order by dt.dimension
						OPTION  (MAXRECURSION 0)";
        return connection.Query<FaxInOutDataPoint>(sql, new { startDate, endDate, teamId }, null, 
            true, null, System.Data.CommandType.Text).ToList();
    }
}

        /// <summary>
        /// A column name cannot be passed as a SQL parameter, so the flag column is inserted with
        /// string.Format. Only the two literals above can reach it, and every RecordType other than
        /// Voice uses IsFax. Year and month come from the web server's clock, and Single fits
        /// because an ungrouped COUNT always returns exactly one row.
        /// </summary>
        public int GetCountMonthToDate(RecordType type)
        {
            var dbName = "IsFax";
            if (type == RecordType.Voice)
            {
                dbName = "IsAudio";
            }
            using (var conn = GetOpenConnection())
            {
                var sql = string.Format(@" select count(f.TrackingNumber) 
					from TransactionFact f
					join TimeDim t on f.TimeID = t.TimeID
					where t.Year = @year	
					and t.month = @month
					and TransactionTypeID in (Select TransactionTypeID from Reporting.dbo.TransactionTypeDim where {0} = 1)", dbName);
                return conn.Query<int>(sql,
                    new
                    {
                        year = DateTime.Now.Year,
                        month = DateTime.Now.Month
                    }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Same as GetCountMonthToDate, except the filter is on the current year alone.
        /// </summary>
        public int GetCountYearToDate(RecordType type)
        {
            var dbName = "IsFax";
            if (type == RecordType.Voice)
            {
                dbName = "IsAudio";
            }
            using (var conn = GetOpenConnection())
            {
                var sql = string.Format(@" select count(f.TrackingNumber) 
					from TransactionFact f
					join TimeDim t on f.TimeID = t.TimeID
					where t.Year = @year	
					and TransactionTypeID in (Select TransactionTypeID from Reporting.dbo.TransactionTypeDim where {0} = 1)", dbName);
                return conn.Query<int>(sql,
                    new
                    {
                        year = DateTime.Now.Year,
                    }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// AddDays handles month and year boundaries, so on the first of a month year, month and
        /// day describe the last day of the previous month. The three parts are then matched
        /// separately against TimeDim.
        /// </summary>
        public int GetCountYesterday(RecordType type)
        {
            var dbName = "IsFax";
            if (type == RecordType.Voice)
            {
                dbName = "IsAudio";
            }
            var yesterday = DateTime.Now.AddDays(-1.0);
            var year = yesterday.Year;
            var month = yesterday.Month;
            var day = yesterday.Day;
            using (var conn = GetOpenConnection())
            {
                var sql = string.Format(@" select count(f.TrackingNumber) 
					from TransactionFact f
					join TimeDim t on f.TimeID = t.TimeID
					where t.Year = @year	
					and t.month = @month
					and t.day = @day
					and TransactionTypeID in (Select TransactionTypeID from Reporting.dbo.TransactionTypeDim where {0} = 1)", dbName);

                return conn.Query<int>(sql,
                    new
                    {
                        year,
                        month,
                        day
                    }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Year is taken from lastMonth as well as the month, so in January the query asks for
        /// December of the previous year.
        /// </summary>
        public int GetCountLastMonth(RecordType type)
        {
            var dbName = "IsFax";
            if (type == RecordType.Voice)
            {
                dbName = "IsAudio";
            }
            var lastMonth = DateTime.Now.AddMonths(-1);
            var year = lastMonth.Year;
            var month = lastMonth.Month;
            using (var conn = GetOpenConnection())
            {
                var sql = string.Format(@" select count(f.TrackingNumber) 
					from TransactionFact f
					join TimeDim t on f.TimeID = t.TimeID
					where t.Year = @year	
					and t.month = @month
					and TransactionTypeID in (Select TransactionTypeID from Reporting.dbo.TransactionTypeDim where {0} = 1)", dbName);

                return conn.Query<int>(sql,
                    new
                    {
                        year,
                        month
                    }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// DATEDIFF(DAY, 0, GETDATE()) counts whole days since SQL Server's base date, and
        /// converting that count back to DATETIME gives today at 00:00 on the database clock. The
        /// query therefore counts rows from midnight onward, with no upper bound.
        /// </summary>
        public int GetTodaysInboundFaxesCount()
        {
            using(var conn = GetOpenConnection())
            {
                var sql = @"SELECT count(1) AS InboundFaxes
					FROM aldavo.dbo.AldaVo
					WHERE (
								  TranType = 'FCI'
								  AND [Status] IN('FC-NODTMF', 'FC-DONE')
								  )
						   AND TranDate >= CONVERT(DATETIME, DATEDIFF(DAY, 0, GETDATE()))";
                return conn.Query<int>(sql, new {}, null, true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Uses the same midnight cutoff as GetTodaysInboundFaxesCount, matching a single TranType
        /// with no status condition.
        /// </summary>
        public int GetTodaysOutboundFaxesCount()
        {
            using (var conn = GetOpenConnection())
            {
                var sql = @"SELECT count(1) AS OutboundFaxes
					FROM aldavo.dbo.AldaVo
					WHERE 
						TranType = 'FC'              
						AND TranDate >= CONVERT(DATETIME, DATEDIFF(DAY, 0, GETDATE()))";
                return conn.Query<int>(sql, new { }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Uses the same midnight cutoff as the other "today" counters, over three TranType values.
        /// </summary>
        public int GetTodaysRecordingsCount()
        {
            using (var conn = GetOpenConnection())
            {
                var sql = @"SELECT count(1) AS Recordings
					FROM aldavo.dbo.AldaVo
					WHERE 	TranType IN ('CCM','AV','MC')              
								  AND TranDate >= CONVERT(DATETIME, DATEDIFF(DAY, 0, GETDATE()))";
                return conn.Query<int>(sql, new { }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Uses the same midnight cutoff as the other "today" counters, over a third set of
        /// TranType values.
        /// </summary>
        public int GetTodaysOtherTransactionsCount()
        {
            using (var conn = GetOpenConnection())
            {
                var sql = @"SELECT count(1) AS OtherTransactions
					FROM aldavo.dbo.AldaVo
					WHERE 
								TranType IN ('SK','DOC','FCA')         
						   AND TranDate >= CONVERT(DATETIME, DATEDIFF(DAY, 0, GETDATE()))";
                return conn.Query<int>(sql, new { }, null, 
                    true, null, System.Data.CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Teams whose description begins with "~" are left out, and the rest are sorted by
        /// description.
        /// </summary>
        public List<Team> GetTeams()
        {
            using (var conn = GetOpenConnection())
            {
                return conn.Query<Team>(@"SELECT [TeamID]
                      ,[HospitalCode]
                      ,[TeamCode]
                      ,[TeamDescription]
                  FROM [Reporting].[dbo].[TeamDim]
                WHERE TeamDescription NOT LIKE '~%'
                ORDER BY [TeamDescription]
                ", null, null, 
                    true, null, System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// SurveyName and CqmSurveyId are aliased to Name and Id so Dapper can map them onto
        /// Scorecard.
        /// </summary>
        public List<Scorecard> GetScorecards()
        {
            using (var conn = GetOpenConnection())
            {
                return conn.Query<Scorecard>(@"SELECT SurveyName AS Name, CqmSurveyId AS Id
                FROM [Reporting].[dbo].[CqmSurveyDim]
                WHERE IsExcludedFromReports = 0
                ORDER BY [SurveyName]
                ", null, null, 
                    true, null, System.Data.CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose; every method
        /// here wraps it in a using block. Open throws if the server cannot be reached, before any
        /// query runs.
        /// </summary>
        private SqlConnection GetOpenConnection()
        {
            var conn = new SqlConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// The CTE steps one month at a time from startDate, and DATEADD clamps to month end, so
        /// starting on the 31st steps to the last day of the next month and then stays on that day
        /// of the month. Each step matches TimeDim by calendar month and year within the range.
        /// ISNULL reports months without scores for this scorecard and team as 0. A step whose
        /// TimeDim rows all fall outside the range groups into a row with null Year and Month.
        /// </summary>
        public List<AvgMinMaxDataPoint> GetAvgMinMaxForScorecardByTeam(int scorecardId, string teamId, DateTime startDate, DateTime endDate)
        {
            using (var conn = GetOpenConnection())
            {
                return conn.Query<AvgMinMaxDataPoint>(@"
;With DimensionTable (dimension)
AS
(
SELECT @startDate
union all
SELECT DATEADD(MONTH, 1, dimension)
FROM DimensionTable
WHERE DATEADD(MONTH, 1, dimension)<=@endDate
)

SELECT td.Year, td.Month, ISNULL(AVG(csf.Score),0) AS Average, ISNULL(MIN(csf.Score),0) AS Minimum, ISNULL(MAX(csf.Score),0) AS Maximum
FROM DimensionTable dt
LEFT JOIN TimeDim td on MONTH(td.Date)=MONTH(dt.dimension) AND YEAR(td.Date)=YEAR(dt.dimension) AND td.Date between @startDate and @endDate
LEFT JOIN CqmSurveyFact csf ON td.TimeID = csf.TimeID_Reviewed AND csf.CqmSurveyID = @scorecardId AND csf.TeamID = @teamId
LEFT JOIN CqmSurveyDim csd ON csf.CqmSurveyID = csd.CqmSurveyID
group by td.year, td.month
order by td.year, td.month
OPTION  (MAXRECURSION 0)
                    "
                    , new {startDate, endDate, teamId, scorecardId}, null, 
                    true, null, System.Data.CommandType.Text).ToList();
            }
        }
    }
}
