/*
 * Builds SQL Server PIVOT reports from the reporting warehouse and returns each one as a
 * DataTable. One report averages each user's call duration per transaction type over the last
 * month. The others sum page counts of 'SK' transactions per hospital, department group or team
 * over a chosen date range. Each public ...ByTime method picks a private builder from a time-slice
 * string. That builder lists the period labels in C#, splices them into both the SELECT list and
 * the PIVOT IN list, runs the text through Dapper with ConnectionString, and loads the reader into
 * a table. The C# labels must match the labels the SQL builds from timedim character for
 * character, or those period columns stay null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    internal partial class ReportWarehouseDataAccess
    {
        #region User Average Call Time Report

        /// <summary>
        /// Returns one row per last name, first name and team, with one hh:mm:ss column per
        /// transaction type. PIVOT groups by every SourceTable column other than the pivoted and
        /// aggregated ones, so those three columns form the row key.
        /// </summary>
        public DataTable GetUserAverageCallTimeReport(string hospitalId)
        {
            // Despite its name, this holds the hospital filter. It is added only for a non-empty
            // hospitalId. HospitalId is passed to Dapper either way, and the SQL ignores it when
            // the clause is absent.
            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // These bracketed ids are the PIVOT IN list. Each one must also appear in
            // tranTypeProjection, because the projection reads the pivoted columns by these exact
            // names.
            var tranTypeCriteria = @"[2],
			[3],
			[4],
			[5],
            [11]";
            // DATEADD(second, x, 0) turns the average seconds into a datetime, and CONVERT style
            // 108 keeps hh:mm:ss. For example, 3725 seconds gives 01:02:05. IsNull turns a type
            // with no calls into an empty string.
            var tranTypeProjection = @"IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[5],0),108), '') AS [Trace Voice Anywhere],
    IsNull(CONVERT(CHAR(8),DATEADD(second,[11],0),108), '') AS [Audio Import]";
            // When IsZeroIndexedTranTypes is set, each id drops by one (2→1 … 5→4, 11→10). The
            // column aliases stay the same, so callers see identical headers in both cases.
            if (IsZeroIndexedTranTypes)
            {
                tranTypeCriteria = @"[1],
			[2],
			[3],
			[4],
            [10]";
                tranTypeProjection = @"IsNull(CONVERT(CHAR(8),DATEADD(second,[1],0),108), '') AS [Trace Voice On-Demand],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[2],0),108), '') AS [Trace Voice Face-to-Face],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[3],0),108), '') AS [Trace Voice Auto-Record],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[4],0),108), '') AS [Trace Voice Anywhere],
	IsNull(CONVERT(CHAR(8),DATEADD(second,[10],0),108), '') AS [Audio Import]";
            }
            // The window is relative to the server's getdate(): only rows whose t.[Date] is later
            // than one month ago are averaged. The same three hospital codes are excluded as in
            // every other query in this file.
            var sqlCommandText = @"
SELECT LastName, FirstName, TeamDescription AS [Team],
	" + tranTypeProjection + @"
FROM (
	SELECT tt.transactiontypeid,
		f.CallDuration,
		u.FirstName,
		u.LastName,
		d.TeamDescription
	FROM RecordingFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.[Date] > dateadd(month, -1, getdate()) " + innerQueryDateCriteria + @"
	) AS SourceTable
pivot(AVG(CallDuration) FOR transactiontypeid IN (
			" + tranTypeCriteria + @"
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

            // Disposal runs in reverse order, reader first and then connection. The table is
            // filled before either is disposed, so it does not depend on the connection
            // afterwards. The 360-second timeout applies to the command.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                // DataTable.Load takes its column names from the reader, so the headers are the
                // SELECT aliases and, in the page-sum reports, the period labels.
                dt.Load(dataReader);
                return dt;
            }
        }

        #endregion

        #region Hospital PIX Cert Page Sum Report

        /// <summary>
        /// Dispatches on the exact, case-sensitive strings "Days", "Weeks", "Months" and "Years".
        /// Any other value, including null, returns an empty DataTable with no columns, and no
        /// query is run.
        /// </summary>
        public DataTable GetHospitalPixCertPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetHospitalPixCertPageSumByDay(beginDate, endDate, hospitalId);
                case "Weeks":
                    return GetHospitalPixCertPageSumByWeeks(beginDate, endDate, hospitalId);
                case "Months":
                    return GetHospitalPixCertPageSumByMonths(beginDate, endDate, hospitalId);
                case "Years":
                    return GetHospitalPixCertPageSumByYears(beginDate, endDate, hospitalId);
                default: return new DataTable();
            }
        }
        /// <summary>
        /// Builds one column per calendar year from beginDate.Year to endDate.Year inclusive. For
        /// example, a begin year Y and end year Y+2 give the columns "Y", "Y+1" and "Y+2". If the
        /// begin year is after the end year, the list stays empty.
        /// </summary>
        private DataTable GetHospitalPixCertPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            // Equal years give a single column, which is the same result the loop below would
            // produce.
            if (beginDate.Year == endDate.Year)
            {
                columns.Add(beginDate.Year.ToString());
            }
            else
            {
                for (var year = beginDate.Year; year <= endDate.Year; year++)
                {
                    columns.Add(year.ToString());
                }
            }

            // Adds the hospital filter against HospitalDim's code only when a hospitalId is given.
            // Otherwise every hospital outside the excluded codes is reported.
            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and h.HospitalCode=@HospitalId";
            // {0} is joined with "],[" inside the template's outer brackets, so ["Y","Y+1"]
            // becomes [Y],[Y+1] in both the SELECT list and the IN list. {1} is the optional
            // hospital filter. The WHERE clause has only a lower year bound, and years above
            // endDate.Year get no output column because PIVOT emits only the listed values.
            var sqlCommandText = string.Format(@"
SELECT HospitalDescription AS [Hospital],
	[{0}]
FROM (
	SELECT t.Year,
		tpc.PageCount AS NumPages,
		h.HospitalDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(NumPages) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            // BeginDate is bound as the integer year, not a DateTime, because the query compares
            // it with t.Year.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate.Year,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Produces one "month-year" column for each calendar month touched by the range, inclusive
        /// of both ends. Rows are filtered by the full dates via t.Date, so partial first and last
        /// months sum only the days inside the range.
        /// </summary>
        private DataTable GetHospitalPixCertPageSumByMonths(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            // GetStartOfMonth is called only with month and year, so the day parts of currentDate
            // and endDate do not affect when the loop stops. If beginDate is late in a month and
            // endDate is early in a later one, both months still get a column.
            for (var currentDate = beginDate;
                DateUtilities.GetStartOfMonth(currentDate.Month, currentDate.Year) <=
                DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year);
                currentDate = currentDate.AddMonths(1))
            {
                // The label has no zero padding (month 3 of year Y gives "3-Y"), which matches
                // CAST(t.Month as varchar(4)) in the SQL. Padding either side would leave every
                // column null.
                columns.Add(currentDate.Month + "-" + currentDate.Year);
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and h.HospitalCode=@HospitalId";
            // CombinedDate is built in SQL with the same "month-year" shape as the C# labels. Only
            // pivot values that equal a listed label land in a column.
            var sqlCommandText = string.Format(@"
SELECT HospitalDescription AS [Hospital],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
		h.HospitalDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            // Here BeginDate and EndDate are full DateTimes, compared inclusively with t.Date,
            // which differs from the year-only binding in the Years builder.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Steps through the range seven days at a time and labels each step "week-year" using
        /// GetWeekOfYear and the calendar year of that step's date.
        /// </summary>
        private DataTable GetHospitalPixCertPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            // Only dates of the form beginDate + 7k that are not after endDate are labelled. For
            // example, a 10-day range yields steps at day 0 and day 7, so the loop alone never
            // visits endDate itself.
            for (var date = beginDate; date <= endDate; date = date.AddDays(7))
            {
                columns.Add(GetWeekOfYear(date) + "-" + date.Year);
            }
            // This runs after the loop, on the same list and range, so it can act on the labels
            // the loop produced.
            AddEndDateWeek(columns, beginDate, endDate);

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and h.HospitalCode=@HospitalId";
            // t.WeekOfYear and t.Year are cast to text without padding, so these labels have to
            // match GetWeekOfYear's output exactly. A label that appears twice in {0} would repeat
            // a column name in the IN list.
            var sqlCommandText = string.Format(@"
SELECT HospitalDescription AS [Hospital],
			[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
		h.HospitalDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Produces one column per calendar day from beginDate through endDate inclusive. If
        /// beginDate is after endDate, the list is empty.
        /// </summary>
        private DataTable GetHospitalPixCertPageSumByDay(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            // Only the date part drives the label, but the loop compares full DateTime values. A
            // time of day on beginDate later than the one on endDate leaves out the final day.
            for (var date = beginDate; date <= endDate; date = date.AddDays(1))
            {
                // The invariant culture makes '/' a literal slash. Under other cultures the custom
                // format's '/' becomes the culture's date separator and the labels would not
                // match. For month 3, day 7 and year Y the label is "3/7/Y", with no padding, just
                // like the SQL CASTs.
                columns.Add(date.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and h.HospitalCode=@HospitalId";
            // CombinedDate concatenates unpadded month, day and year to mirror the "M/d/yyyy"
            // labels. varchar(2) holds any month or day number.
            var sqlCommandText = string.Format(@"
SELECT HospitalDescription AS [Hospital],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
		h.HospitalDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }

        #endregion

        #region Group PIX Cert Page Sum Report

        /// <summary>
        /// Same dispatch as the hospital report. It returns department-group rows and is still
        /// filtered by hospital code through TeamDim rather than HospitalDim.
        /// </summary>
        public DataTable GetGroupPixCertPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetGroupPixCertPageSumByDay(beginDate, endDate, hospitalId);
                case "Weeks":
                    return GetGroupPixCertPageSumByWeeks(beginDate, endDate, hospitalId);
                case "Months":
                    return GetGroupPixCertPageSumByMonths(beginDate, endDate, hospitalId);
                case "Years":
                    return GetGroupPixCertPageSumByYears(beginDate, endDate, hospitalId);
                default: return new DataTable();
            }
        }
        /// <summary>
        /// The year columns are built exactly as in GetHospitalPixCertPageSumByYears. Only the row
        /// grouping and the hospital join differ.
        /// </summary>
        private DataTable GetGroupPixCertPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            if (beginDate.Year == endDate.Year)
            {
                columns.Add(beginDate.Year.ToString());
            }
            else
            {
                for (var year = beginDate.Year; year <= endDate.Year; year++)
                {
                    columns.Add(year.ToString());
                }
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // GroupDescription is the department name looked up for the team's code, falling back
            // to the team description when no department matches. The scalar subquery must yield
            // at most one row per team code, or SQL Server raises an error. Teams that share a
            // department are summed into one row.
            var sqlCommandText = string.Format(@"
SELECT GroupDescription AS [Department Group],
	[{0}]
FROM (
	SELECT t.Year,
		tpc.PageCount AS NumPages,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(NumPages) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            // As in the hospital version, the year is bound as an integer for t.Year >=
            // @BeginDate, and the pivot list supplies the upper bound.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate.Year,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Month columns follow the same rules as GetHospitalPixCertPageSumByMonths: inclusive
        /// months with unpadded "month-year" labels.
        /// </summary>
        private DataTable GetGroupPixCertPageSumByMonths(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            // The stop test compares only the month and year passed to GetStartOfMonth. AddMonths
            // keeps the loop on consecutive calendar months even when beginDate's day does not
            // exist in a shorter month.
            for (var currentDate = beginDate;
                DateUtilities.GetStartOfMonth(currentDate.Month, currentDate.Year) <=
                DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year);
                currentDate = currentDate.AddMonths(1))
            {
                columns.Add(currentDate.Month + "-" + currentDate.Year);
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // In this variant {1}, the hospital filter, sits before the date conditions. With
            // AND-only conditions the order has no effect on the rows selected.
            var sqlCommandText = string.Format(@"
SELECT GroupDescription AS [Department Group],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
        ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            // The connection and reader are disposed after Load copies every row, so the returned
            // table is standalone.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Week columns are built as in the hospital weekly report, so the labels come from
        /// GetWeekOfYear on each seventh day and then from AddEndDateWeek.
        /// </summary>
        private DataTable GetGroupPixCertPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            for (var date = beginDate; date <= endDate; date = date.AddDays(7))
            {
                columns.Add(GetWeekOfYear(date) + "-" + date.Year);
            }
            // It runs on the finished loop output, the same as in the other weekly builders.
            AddEndDateWeek(columns, beginDate, endDate);

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // CombinedDate uses t.WeekOfYear and t.Year, so a transaction counts only if its
            // week-year text equals one of the C# labels. GroupDescription resolves team codes to
            // departments as in the yearly group query.
            var sqlCommandText = string.Format(@"
SELECT GroupDescription AS [Department Group],
			[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
    ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Day columns and labels follow GetHospitalPixCertPageSumByDay, one unpadded "M/d/yyyy"
        /// label per day in the range.
        /// </summary>
        private DataTable GetGroupPixCertPageSumByDay(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            for (var date = beginDate; date <= endDate; date = date.AddDays(1))
            {
                // The invariant culture keeps the separator a literal '/', matching the slashes
                // concatenated in the SQL CombinedDate.
                columns.Add(date.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // Rows are keyed by the resolved department or team description. Days with no 'SK'
            // pages for a group come back as null, not zero, because SUM over no rows in PIVOT
            // yields null.
            var sqlCommandText = string.Format(@"
SELECT GroupDescription AS [Department Group],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
    ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }

        #endregion

        #region Team PIX Cert Page Sum Report

        /// <summary>
        /// Same dispatch as the other two page-sum reports, but rows are per TeamDim description
        /// with no department lookup.
        /// </summary>
        public DataTable GetTeamPixCertPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetTeamPixCertPageSumByDay(beginDate, endDate, hospitalId);
                case "Weeks":
                    return GetTeamPixCertPageSumByWeeks(beginDate, endDate, hospitalId);
                case "Months":
                    return GetTeamPixCertPageSumByMonths(beginDate, endDate, hospitalId);
                case "Years":
                    return GetTeamPixCertPageSumByYears(beginDate, endDate, hospitalId);
                default: return new DataTable();
            }
        }
        /// <summary>
        /// The year list is built as in the hospital and group versions. An end year earlier than
        /// the begin year leaves it empty.
        /// </summary>
        private DataTable GetTeamPixCertPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            if (beginDate.Year == endDate.Year)
            {
                columns.Add(beginDate.Year.ToString());
            }
            else
            {
                for (var year = beginDate.Year; year <= endDate.Year; year++)
                {
                    columns.Add(year.ToString());
                }
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // Rows are grouped by TeamDescription alone, so teams that share a description are
            // summed into one row.
            var sqlCommandText = string.Format(@"
SELECT TeamDescription AS [Team],
	[{0}]
FROM (
	SELECT t.Year,
		tpc.PageCount AS NumPages,
		d.TeamDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(NumPages) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY TeamDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            // BeginDate is the integer year, matching the t.Year comparison in the SQL.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate.Year,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Month columns mirror the other monthly builders: each calendar month from beginDate's
        /// through endDate's, labelled "month-year".
        /// </summary>
        private DataTable GetTeamPixCertPageSumByMonths(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            for (var currentDate = beginDate;
                DateUtilities.GetStartOfMonth(currentDate.Month, currentDate.Year) <=
                DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year);
                currentDate = currentDate.AddMonths(1))
            {
                // Unpadded month and year, which must equal CAST(t.Month ...) + '-' + CAST(t.Year
                // ...) for the pivot to fill the column.
                columns.Add(currentDate.Month + "-" + currentDate.Year);
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // The date bounds are inclusive on t.Date, so sums for the first and last months cover
            // only the days inside the range.
            var sqlCommandText = string.Format(@"
SELECT TeamDescription AS [Team],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
		d.TeamDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY TeamDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }

        /// <summary>
        /// Weekly team report. Its columns come from the same seven-day stepping and AddEndDateWeek
        /// call as the hospital and group weekly reports.
        /// </summary>
        private DataTable GetTeamPixCertPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            // The labels must match t.WeekOfYear-t.Year.
            for (var date = beginDate; date <= endDate; date = date.AddDays(7))
            {
                // The year part comes from date.Year of the stepped date, not from timedim, so
                // both halves must agree for the column to fill.
                columns.Add(GetWeekOfYear(date) + "-" + date.Year);
            }
            // This is called after the loop, with the same arguments as in the other weekly
            // builders.
            AddEndDateWeek(columns, beginDate, endDate);

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // The optional team-hospital filter {1} is appended after the inclusive t.Date bounds,
            // and pages are summed per team description and week label.
            var sqlCommandText = string.Format(@"
SELECT TeamDescription AS [Team],
			[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
		d.TeamDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY TeamDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }
        /// <summary>
        /// Daily team report: one column per day, labelled "M/d/yyyy" with the invariant culture,
        /// and rows grouped by TeamDescription.
        /// </summary>
        private DataTable GetTeamPixCertPageSumByDay(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var columns = new List<string>();
            for (var date = beginDate; date <= endDate; date = date.AddDays(1))
            {
                // Labels such as "12/31/Y" and "1/1/Y+1" carry their own year, so a range that
                // crosses a year boundary still keeps distinct columns.
                columns.Add(date.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }

            var innerQueryDateCriteria = string.IsNullOrEmpty(hospitalId)
                ? string.Empty
                : " and d.HospitalCode=@HospitalId";
            // The CombinedDate concatenation matches the C# day labels. The IN list and SELECT
            // list share {0}, so the column order follows the dates.
            var sqlCommandText = string.Format(@"
SELECT TeamDescription AS [Team],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		tpc.PageCount AS NumPages,
		d.TeamDescription
	FROM TransactionFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN Aldavo.dbo.TransactionPageCount tpc
        ON f.TrackingNumber = tpc.TrackingNumber
    INNER JOIN TransactionTypeDim ttd
        ON f.TransactionTypeID = ttd.TransactionTypeID
	where ttd.TransactionType = 'SK' and d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} 
	) AS SourceTable
pivot(sum(NumPages) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY TeamDescription", string.Join("],[", columns.ToArray()), innerQueryDateCriteria);

            // Dapper binds BeginDate, EndDate and HospitalId by name. The 360-second timeout
            // matches every other query in this file.
            using (var sourceCon = new SqlConnection(ConnectionString))
            using (var dataReader = sourceCon.ExecuteReader(sqlCommandText, new
            {
                BeginDate = beginDate,
                EndDate = endDate,
                HospitalId = hospitalId
            }, commandTimeout: 360, commandType: CommandType.Text))
            {
                var dt = new DataTable();
                dt.Load(dataReader);
                return dt;
            }
        }

        #endregion
    }
}
