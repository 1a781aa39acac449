/*
 * Builds fax-page and call-duration reports from the reporting warehouse and returns each as a
 * DataTable. The fax reports sum FaxPageCount per team or per user into one column for each day,
 * week, month or year in the requested range. GetUserFaxPageSumByTime picks the per-user method
 * from the timeSlice text. The call-time reports average CallDuration over the last month per
 * hospital, group or team, with one column per transaction type. Every method builds its SQL as
 * text, runs it on a new connection through Dapper, and loads the whole result into a DataTable
 * before the connection is released.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    partial class ReportWarehouseDataAccess
    {
        /// <summary>
        /// Returns one row per TeamDescription, ordered by team, with a Team column followed by one
        /// summed-page column per calendar month from beginDate's month through endDate's month.
        /// </summary>
        private DataTable GetTeamFaxPageSumByMonths(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var months = new List<string>();
            // The loop compares month starts rather than whole dates, so endDate's month is still
            // included when beginDate's day is later than endDate's. For example, starting on day
            // 20 of month 1 and ending on day 5 of month 3 gives the labels for months 1, 2 and 3.
            for (DateTime i = beginDate; DateUtilities.GetStartOfMonth(i.Month, i.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); i = i.AddMonths(1))
            {
                // Labels have no zero padding, such as "3-" followed by the year. This matches the
                // CombinedDate text the SQL builds with CAST, and PIVOT only fills a column whose
                // name equals that text exactly.
                months.Add(i.Month + "-" + i.Year);
            }

            // Only this fixed clause text goes into the SQL. The hospital value itself travels as
            // the @HospitalCode parameter, and an empty or null hospitalId leaves every hospital
            // in.
            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            // A null or empty value, or exactly "Both Directions", applies no direction filter.
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                // "Inbound" keeps received faxes. Any other text, including misspellings, keeps
                // the rows with IsReceived = 0.
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            // The month labels are written twice, once in the select list and once in the PIVOT IN
            // list, so both lists always match. A label with no matching facts yields a NULL cell.
            // Facts whose CombinedDate is not in the list are dropped. Rows whose HospitalCode is
            // one of the three listed codes are always excluded.
            string query =
            $@"
SELECT TeamDescription AS [Team],
			[{string.Join(@"],[", months.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {subselectClause} {faxFilterClause} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{string.Join(@"],[", months.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                // Load reads every row before the using blocks dispose the reader and the
                // connection, so the returned table stays usable afterwards. Dapper runs the
                // command with a 360-second timeout.
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns the same Team layout as the month version, but with one summed-page column per
        /// week label.
        /// </summary>
        private DataTable GetTeamFaxPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var weeks = new List<string>();
            // Steps a week at a time from beginDate, and endDate's own week is added after the
            // loop; each label is "week-year" to match CombinedDate below.
            for (var i = beginDate; i <= endDate; i = i.AddDays(7))
            {
                // Each label joins GetWeekOfYear's result to i's calendar year. It must produce
                // the same text the SQL builds from t.WeekOfYear and t.Year, or that column stays
                // NULL.
                weeks.Add(GetWeekOfYear(i) + "-" + i.Year);   
            }
            // AddEndDateWeek receives the list itself, so it has to run before the labels are
            // joined into the query text below.
            AddEndDateWeek(weeks, beginDate, endDate);

            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            // This is the same pivot shape as the month query, keyed on week-year text. The
            // optional hospital and direction clauses follow the date bounds here, and since
            // everything is joined with AND their position does not change the result.
            string query =
            $@"
SELECT TeamDescription AS [Team],
			[{string.Join(@"],[", weeks.ToArray())}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {subselectClause} {faxFilterClause}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{string.Join(@"],[", weeks.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns one row per team with one summed-page column per day from beginDate through
        /// endDate.
        /// </summary>
        private DataTable GetTeamFaxPageSumByDay(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var days = new List<string>();
            // InvariantCulture keeps the "/" separator whatever the current culture is. "M/d/yyyy"
            // leaves month and day unpadded (month 3, day 5 gives "3/5/" plus the four-digit
            // year), which matches the SQL's unpadded CAST of t.Month and t.Day.
            for (var i = beginDate; i <= endDate; i = i.AddDays(1))
                days.Add(i.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));

            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            // CombinedDate is assembled here as month/day/year text, so it lines up exactly with
            // the C# day labels used as pivot columns.
            string query =
            $@"
SELECT TeamDescription AS [Team],
			[{string.Join(@"],[", days.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {subselectClause} {faxFilterClause}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{string.Join(@"],[", days.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Sends the request to the per-user report for the grain named in timeSlice. The match is
        /// exact and case-sensitive, and the team-level methods above are not reached from here.
        /// </summary>
        public DataTable GetUserFaxPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetUserFaxPageSumByDay(beginDate, endDate, hospitalId, faxDirection);
                case "Weeks":
                    return GetUserFaxPageSumByWeeks(beginDate, endDate, hospitalId, faxDirection);
                case "Months":
                    return GetUserFaxPageSumByMonths(beginDate, endDate, hospitalId, faxDirection);
                case "Years":
                    return GetUserFaxPageSumByYears(beginDate, endDate, hospitalId, faxDirection);
                default:
                    // Any other timeSlice, including null, returns a DataTable with no columns and
                    // never touches the database.
                    return new DataTable();
            }
        }

        /// <summary>
        /// Returns one row per distinct LastName, FirstName and team combination, ordered by team
        /// and then name, with one summed-page column per year.
        /// </summary>
        private DataTable GetUserFaxPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var years = new List<string>();
            // Both branches give the same result, the years from beginDate.Year through
            // endDate.Year. For example, a begin year of Y and an end year of Y+2 give three
            // labels.
            if (beginDate.Year == endDate.Year)
            {
                years.Add(beginDate.Year.ToString());
            }
            else
            {
                for (var i = beginDate.Year; i <= endDate.Year; i++)
                {
                    years.Add(i.ToString());
                }
            }

            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            // The pivot keys on t.Year directly, and only a lower bound is applied: @BeginDate is
            // bound to the integer year and compared with t.Year. Later years still pass the WHERE
            // clause, but PIVOT only creates the listed year columns. PIVOT groups by every
            // non-pivoted column, so users with the same first name, last name and team share one
            // row.
            string query =
                $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
	[{string.Join(@"],[", years.ToArray())}]
FROM (
	SELECT t.Year,
		f.FaxPageCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {subselectClause} {faxFilterClause} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR Year IN (
			[{string.Join(@"],[", years.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate.Year, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns one row per user name and team combination, with one summed-page column per
        /// calendar month. It uses the same month-label loop and filters as the team month report,
        /// with UserDim joined in to supply the names.
        /// </summary>
        private DataTable GetUserFaxPageSumByMonths(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var months = new List<string>();
            // Month starts are compared here as well, so endDate's month is always included once
            // beginDate's month is not later than it.
            for (DateTime i = beginDate; DateUtilities.GetStartOfMonth(i.Month, i.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); i = i.AddMonths(1))
            {
                months.Add(i.Month + "-" + i.Year);
            }

            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            // The select list starts with LastName, FirstName and Team before the month columns,
            // and the rows are ordered by team and then by name.
            string query =
            $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
			[{string.Join(@"],[", months.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {subselectClause} {faxFilterClause} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{string.Join(@"],[", months.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns per-user week columns using the same week labels and the AddEndDateWeek step as
        /// the team week report.
        /// </summary>
        private DataTable GetUserFaxPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var weeks = new List<string>();
            for (var i = beginDate; i <= endDate; i = i.AddDays(7))
            {
                weeks.Add(GetWeekOfYear(i) + "-" + i.Year);
            }
            // This runs after the loop so that the week containing endDate gets a column.
            AddEndDateWeek(weeks, beginDate, endDate);

            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            // The week-year text built here from t.WeekOfYear and t.Year has to match the C#
            // labels exactly, or that week's cells stay NULL.
            string query =
            $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
			[{string.Join(@"],[", weeks.ToArray())}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {subselectClause} {faxFilterClause}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{string.Join(@"],[", weeks.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns per-user day columns, labelled in the same unpadded month/day/year form as the
        /// team day report.
        /// </summary>
        private DataTable GetUserFaxPageSumByDay(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
        {
            var days = new List<string>();
            // The loop is inclusive of endDate and adds one day per step.
            for (var i = beginDate; i <= endDate; i = i.AddDays(1))
                days.Add(i.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));

            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string faxFilterClause;
            if (string.IsNullOrEmpty(faxDirection) || faxDirection == @"Both Directions")
            {
                faxFilterClause = string.Empty;
            }
            else
            {
                faxFilterClause = faxDirection == @"Inbound" ? " AND f.IsReceived = 1" : " AND f.IsReceived = 0";
            }

            string query =
            $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
			[{string.Join(@"],[", days.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {subselectClause} {faxFilterClause}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{string.Join(@"],[", days.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns one row per HospitalDescription with the average CallDuration for each of five
        /// transaction types, formatted as hh:mm:ss text. Only TimeDim dates after one month before
        /// the database server's current time are counted.
        /// </summary>
        public DataTable GetHospitalAverageCallTimeReport(string hospitalId)
        {
            // Unlike the team and group reports, this filter reads HospitalDim's code, because
            // this query joins HospitalDim instead of TeamDim.
            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and h.HospitalCode=@HospitalCode";

            string query;
            // The two query texts differ only in the transaction type ids. This branch pivots ids
            // 1, 2, 3, 4 and 10, the other pivots 2, 3, 4, 5 and 11, and both map them to the same
            // five column headings.
            if (IsZeroIndexedTranTypes)
            {
                // DATEADD adds the average, taken as a number of seconds, to date zero, and style
                // 108 prints its time of day. So 125 gives "00:02:05", and 90000 gives "01:00:00"
                // because only the time of day is shown. IsNull turns a type with no recordings
                // into an empty string.
                query = $@"
SELECT HospitalDescription AS [Hospital],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[1],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Anywhere],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[10],0),108), '') AS [Audio Import]
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		h.HospitalDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) {subselectClause}
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			[1],
			[2],
			[3],
			[4],
            [10]
			)) AS PivotTable
ORDER BY HospitalDescription";
            }
            else
            {
                // Same layout as above, with each pivoted id one higher except the last, which
                // goes from 10 to 11.
                query = $@"
SELECT HospitalDescription AS [Hospital],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[5],0),108), '') AS [Trace Voice Anywhere],
    IsNull(CONVERT(CHAR(8),DATEADD(second,[11],0),108), '') AS [Audio Import]
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		h.HospitalDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) {subselectClause}
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			[2],
			[3],
			[4],
			[5],
            [11]
			)) AS PivotTable
ORDER BY HospitalDescription";
            }

            //do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { HospitalCode = hospitalId }, commandTimeout: 360))
            {
                // The finished table holds only text cells besides the name column, because every
                // average has already been converted to a string in SQL.
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns one row per group name with the same five averaged call-time columns and the
        /// same one-month window as the hospital report.
        /// </summary>
        public DataTable GetGroupAverageCallTimeReport(string hospitalId)
        {
            // Filters on TeamDim's HospitalCode, which is the table this query joins.
            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string query;
            if (IsZeroIndexedTranTypes)
            {
                // GroupDescription takes the DepartmentName from the Aldavo database whose
                // TeamMaster.Team equals the team's TeamCode, and falls back to TeamDescription
                // when there is no match. As a scalar subquery it must return at most one row, or
                // SQL Server raises an error. Teams that resolve to the same name are averaged
                // together.
                query = $@"
SELECT GroupDescription AS [Group],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[1],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Anywhere],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[10],0),108), '') AS [Audio Import]
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) {subselectClause}
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			[1],
			[2],
			[3],
			[4],
            [10]
			)) AS PivotTable
ORDER BY GroupDescription";
            }
            else
            {
                // Same department lookup as above, with the shifted set of transaction type ids.
                query = $@"
SELECT GroupDescription AS [Group],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[5],0),108), '') AS [Trace Voice Anywhere],
    IsNull(CONVERT(CHAR(8),DATEADD(second,[11],0),108), '') AS [Audio Import]
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) {subselectClause}
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			[2],
			[3],
			[4],
			[5],
            [11]
			)) AS PivotTable
ORDER BY GroupDescription";
            }

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { HospitalCode = hospitalId }, commandTimeout: 360))
            {
                // As in the other methods, the reader is fully consumed into the table before the
                // connection is disposed.
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns one row per TeamDescription with the five averaged call-time columns over the
        /// last month, ordered by team.
        /// </summary>
        public DataTable GetTeamAverageCallTimeReport(string hospitalId)
        {
            var subselectClause = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalCode";

            string query;
            // The IsZeroIndexedTranTypes flag chooses between the two id sets exactly as in the
            // hospital and group reports.
            if (IsZeroIndexedTranTypes)
            {
                // This query matches the group version without the department lookup, so each team
                // keeps its own TeamDescription as the row label.
                query = $@"
SELECT TeamDescription AS [Team],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[1],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Anywhere],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[10],0),108), '') AS [Audio Import]
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		d.TeamDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) {subselectClause}
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			[1],
			[2],
			[3],
			[4],
            [10]
			)) AS PivotTable
ORDER BY TeamDescription";
            }
            else
            {
                query = $@"
SELECT TeamDescription AS [Team],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[5],0),108), '') AS [Trace Voice Anywhere],
    IsNull(CONVERT(CHAR(8),DATEADD(second,[11],0),108), '') AS [Audio Import]
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		d.TeamDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) {subselectClause}
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			[2],
			[3],
			[4],
			[5],
            [11]
			)) AS PivotTable
ORDER BY TeamDescription";
            }

            // do the query
            using (var conn = new SqlConnection(ConnectionString))
            using (var reader = conn.ExecuteReader(query, new { HospitalCode = hospitalId }, commandTimeout: 360))
            {
                var dataTable = new DataTable();
                dataTable.Load(reader);
                return dataTable;
            }
        }
    }
}
