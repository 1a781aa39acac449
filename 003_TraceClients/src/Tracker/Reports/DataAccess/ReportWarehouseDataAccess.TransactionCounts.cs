/*
 * Builds SQL Server PIVOT queries over the transaction fact table and returns transaction counts
 * as DataTables. Each result has one row per team, user, hospital or department group, and one
 * column per transaction type or time bucket. For the time reports, a public dispatcher picks a
 * private method by the timeSlice text. Each method first builds its list of bucket keys in C#,
 * because PIVOT needs a fixed IN list, and then splices that list into both the SELECT list and
 * the IN clause, so the keys must equal the text the inner query builds from timedim. Every query
 * excludes three fixed hospital codes, runs through Dapper with a 360 second timeout, and loads
 * the reader into a new DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
    partial class ReportWarehouseDataAccess
    {
        /// <summary>
        /// 
        /// Teams
        /// 
        /// </summary>

        public DataTable GetTeamTransactionCountsProduct(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            // The hospital clause is appended only when hospitalId has text. The HospitalId
            // parameter is sent either way and goes unused when the clause is absent.
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId"; 
            // columns is the PIVOT IN list of transaction type ids, and names renames each id
            // column for output. Both must hold the same ids, so that every pivoted column gets a
            // label. A type id missing from columns still passes the WHERE but has no column, so
            // PIVOT drops its rows. With this numbering, id 1 gets the first label and id 11 gets
            // the last.
            string columns = "[1],\r\n\t\t\t[2],\r\n\t\t\t[3],\r\n\t\t\t[4],\r\n\t\t\t[5],\r\n\t\t\t[6],\r\n\t\t\t[7],\r\n\t\t\t[8],\r\n\t\t\t[9],\r\n\t\t\t[10],\r\n            [11]";
            string names = "[1] AS [PixCert],\r\n    [2] AS[Trace Voice On - Demand],\r\n\t[3] AS[Trace Voice Face - to - Face],\r\n\t[4] AS[Trace Voice Auto - Record],\r\n\t[5] AS[Trace Voice Anywhere],\r\n\t[6] AS[AldaVo],\r\n\t[7] AS[Fax Outbound],\r\n\t[8] AS[Fax Paper],\r\n\t[9] AS[Fax Inbound],\r\n\t[10] AS[Document],\r\n    [11] AS [Audio Import]";
            // When type ids start at zero, each label moves down one id, so id 0 takes the first
            // label and id 10 takes the last. The labels and their order stay the same, which
            // keeps the output columns identical for either numbering.
            if (IsZeroIndexedTranTypes)
            {
                columns = "[0],\r\n            [1],\r\n\t\t\t[2],\r\n\t\t\t[3],\r\n\t\t\t[4],\r\n\t\t\t[5],\r\n\t\t\t[6],\r\n\t\t\t[7],\r\n\t\t\t[8],\r\n\t\t\t[9],\r\n\t\t\t[10]";
                names = "[0] AS [PixCert],\r\n    [1] AS[Trace Voice On - Demand],\r\n\t[2] AS[Trace Voice Face - to - Face],\r\n\t[3] AS[Trace Voice Auto - Record],\r\n\t[4] AS[Trace Voice Anywhere],\r\n\t[5] AS[AldaVo],\r\n\t[6] AS[Fax Outbound],\r\n\t[7] AS[Fax Paper],\r\n\t[8] AS[Fax Inbound],\r\n\t[9] AS[Document],\r\n    [10] AS [Audio Import]";
            }

            // The inner query yields one row per fact with a constant TranCount of 1, so COUNT
            // gives the number of facts per team and type. PIVOT groups by every inner column that
            // is neither pivoted nor counted, which here is only TeamDescription. Teams that share
            // a description therefore fall into one row.
            var sql = @"
SELECT TeamDescription AS [Team],
	" + names + @"
FROM (
	SELECT tt.transactiontypeid,
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.[Date] >= @BeginDate AND t.[Date] <= @EndDate " + tailWhere + @"
	) AS SourceTable
pivot(COUNT(TranCount) FOR transactiontypeid IN (
			" + columns +@"
			)) AS PivotTable
ORDER BY TeamDescription";

            // Load reads every row inside the using blocks, so the table is complete before the
            // reader and the connection are disposed. The command timeout is given in seconds.
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId,
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                // Load takes its column names from the reader, so the table has Team followed by
                // the aliases in names, in that order.
                dt.Load(reader);
                return dt;
            }
        }
        /// <summary>
        /// Works like the team report, but the inner query also joins UserDim. Each output row is
        /// therefore one combination of last name, first name, user id and team, and a user with
        /// facts in two teams gets two rows.
        /// </summary>
        public DataTable GetUserTransactionCountsProduct(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
            string columns = "[1],\r\n\t\t\t[2],\r\n\t\t\t[3],\r\n\t\t\t[4],\r\n\t\t\t[5],\r\n\t\t\t[6],\r\n\t\t\t[7],\r\n\t\t\t[8],\r\n\t\t\t[9],\r\n\t\t\t[10],\r\n            [11]";
            string names = "[1] AS [PixCert],\r\n    [2] AS[Trace Voice On - Demand],\r\n\t[3] AS[Trace Voice Face - to - Face],\r\n\t[4] AS[Trace Voice Auto - Record],\r\n\t[5] AS[Trace Voice Anywhere],\r\n\t[6] AS[AldaVo],\r\n\t[7] AS[Fax Outbound],\r\n\t[8] AS[Fax Paper],\r\n\t[9] AS[Fax Inbound],\r\n\t[10] AS[Document],\r\n    [11] AS [Audio Import]";
            // Uses the same id shift as the team report: in zero-based numbering, id 0 carries the
            // first label.
            if (IsZeroIndexedTranTypes)
            {
                columns = "[0],\r\n            [1],\r\n\t\t\t[2],\r\n\t\t\t[3],\r\n\t\t\t[4],\r\n\t\t\t[5],\r\n\t\t\t[6],\r\n\t\t\t[7],\r\n\t\t\t[8],\r\n\t\t\t[9],\r\n\t\t\t[10]";
                names = "[0] AS [PixCert],\r\n    [1] AS[Trace Voice On - Demand],\r\n\t[2] AS[Trace Voice Face - to - Face],\r\n\t[3] AS[Trace Voice Auto - Record],\r\n\t[4] AS[Trace Voice Anywhere],\r\n\t[5] AS[AldaVo],\r\n\t[6] AS[Fax Outbound],\r\n\t[7] AS[Fax Paper],\r\n\t[8] AS[Fax Inbound],\r\n\t[9] AS[Document],\r\n    [10] AS [Audio Import]";
            }

            // The grouping columns here are LastName, FirstName, TeamDescription and RhaId. Adding
            // any other column to the inner select would also add it to the grouping and split the
            // rows further.
            var sql = @"
SELECT LastName, FirstName, RhaId as [User ID], TeamDescription AS [Team],
	" + names + @"
FROM (
	SELECT tt.transactiontypeid,
		1 AS TranCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription,
        u.RhaId
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.[Date] >= @BeginDate AND t.[Date] <= @EndDate " + tailWhere + @"
	) AS SourceTable
pivot(COUNT(TranCount) FOR transactiontypeid IN (
			" + columns + @"
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId,
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                // The caller owns the returned table; nothing here keeps a reference to it.
                return dt;
            }
        }
        /// <summary>
        /// 
        /// Hospital
        /// 
        /// </summary>
        public DataTable GetHospitalTransactionCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            // Matching is exact and case-sensitive, so only these four texts select a report. Any
            // other value, null included, falls to default and returns a table with no columns and
            // no rows.
            switch (timeSlice)
            {
                case "Days":
                    return GetHospitalTransactionCountsByDay(beginDate, endDate, hospitalId, transactionTypeId);
                case "Weeks":
                    return GetHospitalTransactionCountsByWeeks(beginDate, endDate, hospitalId, transactionTypeId);
                case "Months":
                    return GetHospitalTransactionCountsByMonths(beginDate, endDate, hospitalId, transactionTypeId);
                case "Years":
                    return GetHospitalTransactionCountsByYears(beginDate, endDate, hospitalId, transactionTypeId);
                default:
                    return new DataTable();
            }
        }

        /// <summary>
        /// Counts per hospital per calendar year. The keys are plain year numbers that match
        /// t.Year.
        /// </summary>
        private DataTable GetHospitalTransactionCountsByYears(DateTime beginDate, DateTime endDate,string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();

            // When both dates fall in one year, there is a single column, for example 2024.
            // Otherwise there is one column per year, so 2022 to 2024 gives 2022, 2023 and 2024.
            // beginDate must not be in a later year than endDate, or no key is added.
            if (beginDate.Year == endDate.Year)
            {
                columns.Add(beginDate.Year.ToString());
            }
            else
            {
                for (int i = beginDate.Year; i <= endDate.Year; i++)
                {
                    columns.Add(i.ToString());
                }
            }
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and h.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            // When a type id is given, its integer value is written as a number into the SQL text,
            // not sent as a parameter. When no id is given, every type is counted.
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // The bracketed key list appears twice: once as the output columns after Hospital, and
            // once as the IN list. The inner filter compares only years, so the first column
            // counts the whole of beginDate's year. Rows from years after endDate pass the filter
            // but have no column, so PIVOT drops them.
            var sql = $@"
SELECT HospitalDescription AS [Hospital],
	[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT t.Year,
		1 AS TranCount,
		h.HospitalDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {tailWhere} {tranWhere} and t.Year >= @BeginDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR Year IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY HospitalDescription";

            // Only the begin year and the hospital id are sent. endDate limits the result only
            // through the column list.
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate.Year,
                    HospitalId = hospitalId,
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        private DataTable GetHospitalTransactionCountsByMonths(DateTime beginDate, DateTime endDate,string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();

            // AddMonths keeps the loop on calendar months even from a day such as the 31st, which
            // .NET clamps to a shorter month's last day; for example, Jan 31 2024 becomes Feb 29
            // 2024. The condition compares month starts, so endDate's month is included whatever
            // its day.
            for (var dt = beginDate; DateUtilities.GetStartOfMonth(dt.Month, dt.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); dt = dt.AddMonths(1))
            {
                // Month and year are not padded, for example 3-2024. This matches CAST(t.Month) +
                // '-' + CAST(t.Year) in the inner query, which also adds no leading zero.
                columns.Add(dt.Month.ToString() + "-" + dt.Year.ToString());
            }
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and h.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // Unlike the year report, this filters on full dates. The first and last month columns
            // therefore count only the days from beginDate through endDate.
            var sql = $@"
SELECT HospitalDescription AS [Hospital],
			[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		h.HospitalDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {tailWhere} {tranWhere}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY HospitalDescription";

            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        private DataTable GetHospitalTransactionCountsByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();
            // This makes one column per 7-day step from beginDate, and covers endDate's week. For
            // example, Jan 1 through Jan 20 steps Jan 1, 8 and 15, giving three columns. The key
            // must equal timedim's WeekOfYear-Year text for the same week to receive counts. Two
            // steps yielding the same key would repeat a column name in the IN list.
            for (var dt = beginDate; dt <= endDate; dt = dt.AddDays(7))
            {
                columns.Add(GetWeekOfYear(dt).ToString() + "-" + dt.Year.ToString());
            }
            // Runs after the loop on the list the loop built, with both range ends, so the endDate
            // week logic sees the keys already present.
            AddEndDateWeek(columns, beginDate, endDate);
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and h.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // The inner key is WeekOfYear-Year from timedim. Rows whose key is not in the C# list
            // pass the date filter but are dropped by PIVOT, so the C# week numbering and timedim
            // must agree.
            var sql = $@"
SELECT HospitalDescription AS [Hospital],
			[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		h.HospitalDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {tailWhere} {tranWhere}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY HospitalDescription";
            // The date bounds are sent as parameters, and only the type id is written into the
            // text.
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        private DataTable GetHospitalTransactionCountsByDay(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();

            // Adds one column per calendar day with both ends included, so Mar 1 to Mar 3 gives
            // three columns. A long range gives a correspondingly wide table and a long IN list.
            for (var dt = beginDate; dt <= endDate; dt = dt.AddDays(1))
            {
                // The invariant culture keeps "/" as the separator, so these names match the SQL
                // keys below. There is no padding, for example 3/5/2024.
                columns.Add(dt.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and h.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // varchar(2) holds any month or day number, and the casts add no leading zeros, so
            // each key matches the C# M/d/yyyy text for the same date.
            var sql = $@"
SELECT HospitalDescription AS [Hospital],
			[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		h.HospitalDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {tailWhere} {tranWhere}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY HospitalDescription";
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }
        /// <summary>
        /// 
        /// Group
        /// 
        /// </summary>
        public DataTable GetGroupTransactionCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            // Uses the same routing as the hospital dispatcher, but goes to the department group
            // reports. Any other slice text gives an empty table with no columns.
            switch (timeSlice)
            {
                case "Days":
                    return GetGroupTransactionCountsByDay(beginDate, endDate, hospitalId, transactionTypeId);
                case "Weeks":
                    return GetGroupTransactionCountsByWeeks(beginDate, endDate, hospitalId, transactionTypeId);
                case "Months":
                    return GetGroupTransactionCountsByMonths(beginDate, endDate, hospitalId, transactionTypeId);
                case "Years":
                    return GetGroupTransactionCountsByYears(beginDate, endDate, hospitalId, transactionTypeId);
                default:
                    return new DataTable();
            }
        }

        /// <summary>
        /// Uses the same year keys and year-only filter as the hospital year report. Rows come from
        /// TeamDim, though, so the hospital filter checks the team's hospital code.
        /// </summary>
        private DataTable GetGroupTransactionCountsByYears(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();

            if (beginDate.Year == endDate.Year)
            {
                columns.Add(beginDate.Year.ToString());
            }
            else
            {
                for (int i = beginDate.Year; i <= endDate.Year; i++)
                {
                    columns.Add(i.ToString());
                }
            }
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();
            // Each team is labelled by its department name from the Aldavo tables, or by its own
            // description when no department is found. A scalar subquery must return at most one
            // row, so a team code that maps to two departments makes the query fail. Teams that
            // share a department collapse into one pivot row, because GroupDescription is the only
            // grouping column.
            var sql = $@"
SELECT GroupDescription AS [Department Group],
	[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT t.Year,
		1 AS TranCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {tailWhere} {tranWhere} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR Year IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY GroupDescription";
            // As in the hospital year report, only beginDate's year is sent. The year list is the
            // only thing that limits later years.
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate.Year,
                    HospitalId = hospitalId,
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        private DataTable GetGroupTransactionCountsByMonths(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();

            // Steps a month at a time just like the hospital month report, so keys such as 3-2024
            // match the inner CombinedDate.
            for (var dt = beginDate; DateUtilities.GetStartOfMonth(dt.Month, dt.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); dt = dt.AddMonths(1))
            {
                columns.Add(dt.Month.ToString() + "-" + dt.Year.ToString());
            }
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // The department lookup runs for each fact row, and PIVOT groups on the looked-up
            // name. Unlike the group year report, the filter here uses full dates from beginDate
            // through endDate.
            var sql = $@"
SELECT GroupDescription AS [Department Group],
			[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {tailWhere} {tranWhere} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY GroupDescription";
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        private DataTable GetGroupTransactionCountsByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();
            // Builds the week keys with the same 7-day stepping and helpers as the hospital week
            // report. A given range therefore yields the same week columns in both reports.
            for (var dt = beginDate; dt <= endDate; dt = dt.AddDays(7))
            {
                columns.Add(GetWeekOfYear(dt).ToString() + "-" + dt.Year.ToString());
            }
            AddEndDateWeek(columns, beginDate, endDate);
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // The inner key is built from timedim's WeekOfYear and Year in the same way as the
            // hospital week query. Department names from the lookup form the rows.
            var sql = $@"
SELECT GroupDescription AS [Department Group],
			[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {tailWhere} {tranWhere}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY GroupDescription";
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        private DataTable GetGroupTransactionCountsByDay(DateTime beginDate, DateTime endDate,string hospitalId, int? transactionTypeId = null)
        {
            var columns = new List<string>();

            for (var dt = beginDate; dt <= endDate; dt = dt.AddDays(1))
            {
                // Uses the same unpadded M/d/yyyy keys as the hospital day report, which match the
                // Month/Day/Year casts in the query below.
                columns.Add(dt.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }
            string tailWhere = String.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId"; // returns only for selected hospital when provided
            string tranWhere = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId.ToString();

            // Rows are department group names, falling back to team descriptions. The day columns
            // come from the list built above, in date order.
            var sql = $@"
SELECT GroupDescription AS [Department Group],
			[{string.Join("],[", columns.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {tailWhere} {tranWhere}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", columns.ToArray())}]
			)) AS PivotTable
ORDER BY GroupDescription";
            using (var connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql
                , new
                {
                    BeginDate = beginDate,
                    EndDate = endDate,
                    HospitalId = hospitalId
                }
                , commandTimeout: 360
                , commandType: CommandType.Text))
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }
        /// <summary>
        /// 
        /// Team
        /// 
        /// </summary>
        public DataTable GetTeamTransactionCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate,string hospitalId, int? transactionTypeId = null)
        {
            // Routes to the team-level time reports by the same four texts. Any other text, null
            // included, returns an empty DataTable.
            switch (timeSlice)
            {
                case "Days":
                    return GetTeamTransactionCountsByDay(beginDate, endDate, hospitalId, transactionTypeId);
                case "Weeks":
                    return GetTeamTransactionCountsByWeeks(beginDate, endDate, hospitalId, transactionTypeId);
                case "Months":
                    return GetTeamTransactionCountsByMonths(beginDate, endDate, hospitalId, transactionTypeId);
                case "Years":
                    return GetTeamTransactionCountsByYears(beginDate, endDate, hospitalId, transactionTypeId);
                default:
                    return new DataTable();
            }
        }
    }
}
