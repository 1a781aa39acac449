/*
 * Builds pivoted count tables for the team, user and fax-indexing reports, with one row per team,
 * user or department label and one column per year, month, week or day. The public dispatchers
 * pick a private builder by its exact time-slice name. Each builder makes its header keys in C#,
 * puts the same list into both the outer SELECT and the PIVOT IN list, and adds optional hospital
 * and transaction-type filter text. It then runs the query through Dapper with ConnectionString
 * and a 360-second timeout, and loads the reader into a DataTable. The weekly builders also rely
 * on GetWeekOfYear and AddEndDateWeek, and GetTeamTransactionCountsByTime reaches the team
 * builders.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
	partial class ReportWarehouseDataAccess
	{
		private System.Data.DataTable GetTeamTransactionCountsByYears(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)		
		{
			var yearHeaders = new List<string>();
			// One header per calendar year from beginDate's year to endDate's year. For example,
			// 2022 to 2024 gives [2022],[2023],[2024].
			if (beginDate.Year == endDate.Year)
				yearHeaders.Add(beginDate.Year.ToString());
			else
			{
				// When beginDate's year is after endDate's year, this loop adds nothing. The SQL
				// then holds an empty "[]" column name, which SQL Server rejects, so ExecuteReader
				// throws.
				for (var y = beginDate.Year; y <= endDate.Year; y++)
				{
					yearHeaders.Add(y.ToString());
				}
			}

			// A null or empty hospitalId adds no hospital filter, so all hospitals are counted
			// apart from the codes excluded in the query. The value is bound as @HospitalId.
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			// A null transactionTypeId means all transaction types are counted.
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// Only TeamDescription is left as a PIVOT grouping column, so each team gets one row.
			// COUNT(TranCount) counts one per fact row and gives 0 for a listed year with no rows.
			// Fact rows missing a time or team match drop out at the inner joins.
			var queryString = $@"
SELECT TeamDescription AS [Team],
	[{string.Join("],[", yearHeaders.ToArray())}]
FROM (
	SELECT t.Year,
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {hospitalIdCondition} {transactionTypeCondition} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR Year IN (
			[{string.Join("],[", yearHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

			// A 360-second command timeout allows for large pivots over the warehouse. The
			// connection and reader are disposed once the table is loaded.
			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate.Year, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Counts team transactions per month. Unlike the yearly version, rows are bounded by the
		/// full beginDate and endDate values against t.Date, both ends inclusive.
		/// </summary>
		private System.Data.DataTable GetTeamTransactionCountsByMonths(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var monthHeaders = new List<string>();
			// Compares start-of-month values, so a partly covered end month still gets a column.
			// For example, 15 Jan to 3 Mar 2024 gives "1-2024", "2-2024" and "3-2024". The headers
			// must use the same "M-yyyy" form as the SQL CombinedDate, or the pivot column stays
			// NULL.
			for (var rollDate = beginDate; DateUtilities.GetStartOfMonth(rollDate.Month, rollDate.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); rollDate = rollDate.AddMonths(1))
				monthHeaders.Add(rollDate.Month.ToString() + "-" + rollDate.Year.ToString());


			// The hospital code goes through the @HospitalId parameter. The type id is an int, so
			// the text appended to the SQL is digits only, for example " and f.TransactionTypeID =
			// 4".
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// CombinedDate is built from integer month and year, so the keys look like "3-2024". A
			// month key that is missing from the header list is discarded by PIVOT rather than
			// causing an error.
			var queryString = $@"
SELECT TeamDescription AS [Team],
			[{string.Join("],[", monthHeaders.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {hospitalIdCondition} {transactionTypeCondition} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", monthHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

			// Both dates are sent as DateTime values here, because the monthly filter compares
			// t.Date rather than the year alone.
			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Counts team transactions per week. The keys pair timedim's WeekOfYear with its Year, and
		/// the C# side produces them through GetWeekOfYear on each stepped date.
		/// </summary>
		private System.Data.DataTable GetTeamTransactionCountsByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var weekHeaders = new List<string>();
			// Steps seven days from beginDate, so each header is the week of beginDate,
			// beginDate+7 and so on. For example, 1 Jan to 20 Jan rolls 1, 8 and 15 Jan, giving
			// three headers. Each "week-year" text must equal timedim's WeekOfYear + '-' + Year
			// for the counts to land.
			for (var rollDate = beginDate; rollDate <= endDate; rollDate = rollDate.AddDays(7))
				weekHeaders.Add(GetWeekOfYear(rollDate).ToString() + "-" + rollDate.Year.ToString());
			// Runs after the stepping loop and works on the same list. Whatever headers it leaves
			// become both the selected columns and the PIVOT IN list.
			AddEndDateWeek(weekHeaders, beginDate, endDate);


			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// The date bounds come before the optional filters here. AND order does not change the
			// result. A week in the range whose key is not in the header list has its rows dropped
			// by PIVOT.
			var queryString = $@"
SELECT TeamDescription AS [Team],
			[{string.Join("],[", weekHeaders.ToArray())}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {hospitalIdCondition} {transactionTypeCondition}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", weekHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Counts team transactions per calendar day. The number of columns equals the number of
		/// days in the range, so a 31-day range gives 31 count columns after Team.
		/// </summary>
		private System.Data.DataTable GetTeamTransactionCountsByDay(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var dayHeaders = new List<string>();
			// One column per calendar day, inclusive of both ends. "M/d/yyyy" has no zero padding,
			// to match the SQL CAST of Month/Day/Year. For example, 5 March 2024 becomes
			// "3/5/2024". beginDate must not be after endDate, or no headers are produced.
			for (var rollDate = beginDate; rollDate <= endDate; rollDate = rollDate.AddDays(1))
				dayHeaders.Add(rollDate.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
			
			
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// The key uses varchar(2) for month and day, and CAST of an int never pads with zeros,
			// so 5 March 2024 becomes "3/5/2024", the same text as the C# header.
			var queryString = $@"
SELECT TeamDescription AS [Team],
			[{string.Join("],[", dayHeaders.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {hospitalIdCondition} {transactionTypeCondition}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", dayHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription";

			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Picks the pivot granularity from timeSlice. Matching is exact and case-sensitive
		/// ("Days", "Weeks", "Months", "Years"). Any other value returns an empty DataTable with no
		/// columns instead of throwing.
		/// </summary>
		public System.Data.DataTable GetUserTransactionCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null)
		{
			// A null timeSlice also reaches default. The other arguments are passed through
			// unchanged to the chosen builder.
			switch (timeSlice)
			{
				case "Days":
					return GetUserTransactionCountsByDay(beginDate, endDate, hospitalId, transactionTypeId);
				case "Weeks":
					return GetUserTransactionCountsByWeeks(beginDate, endDate, hospitalId, transactionTypeId);
				case "Months":
					return GetUserTransactionCountsByMonths(beginDate, endDate, hospitalId, transactionTypeId);
				case "Years":
					return GetUserTransactionCountsByYears(beginDate, endDate, hospitalId, transactionTypeId);
				default:
					return new System.Data.DataTable();
			}
		}

		/// <summary>
		/// Counts transactions per user per year. LastName, FirstName and TeamDescription are the
		/// PIVOT grouping columns, so a user in two teams gets two rows. Two users with identical
		/// names in one team share a row, because no user id column is kept. Year bounding works as
		/// in the team yearly report: only t.Year &gt;= beginDate.Year applies.
		/// </summary>
		private System.Data.DataTable GetUserTransactionCountsByYears(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var yearHeaders = new List<string>();
			if (beginDate.Year == endDate.Year)
				yearHeaders.Add(beginDate.Year.ToString());
			else
			{
				for (var y = beginDate.Year; y <= endDate.Year; y++)
				{
					yearHeaders.Add(y.ToString());
				}
			}

			// A null or empty hospitalId counts every hospital outside the excluded codes. A null
			// transactionTypeId counts every type.
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// The added inner join to UserDim drops fact rows whose UserID has no user row. Rows
			// are sorted by team first, then by name.
			var queryString = $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
	[{string.Join("],[", yearHeaders.ToArray())}]
FROM (
	SELECT t.Year,
		1 AS TranCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {hospitalIdCondition} {transactionTypeCondition} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR Year IN (
			[{string.Join("],[", yearHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

			// Only the begin year is bound. EndDate is not sent because this query never
			// references it.
			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate.Year, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}
		
		/// <summary>
		/// Counts transactions per user per month, with rows bounded by the full dates on t.Date,
		/// both ends inclusive.
		/// </summary>
		private System.Data.DataTable GetUserTransactionCountsByMonths(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var monthHeaders = new List<string>();
			// Builds one "M-yyyy" header per month touched by the range, with no zero padding, to
			// match CAST(t.Month) + '-' + CAST(t.Year) in the query.
			for (var rollDate = beginDate; DateUtilities.GetStartOfMonth(rollDate.Month, rollDate.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); rollDate = rollDate.AddMonths(1))
				monthHeaders.Add(rollDate.Month.ToString() + "-" + rollDate.Year.ToString());

			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// The pivot output keeps LastName, FirstName and Team before the month columns, in
			// that order. Callers reading by position depend on that order.
			var queryString = $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
			[{string.Join("],[", monthHeaders.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {hospitalIdCondition} {transactionTypeCondition} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", monthHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Counts transactions per user per week, using the same stepping, key shape and
		/// AddEndDateWeek call as the team weekly report.
		/// </summary>
		private System.Data.DataTable GetUserTransactionCountsByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var weekHeaders = new List<string>();
			// Same weekly stepping as the team version. The headers must match CAST(t.WeekOfYear)
			// + '-' + CAST(t.Year) exactly.
			for (var rollDate = beginDate; rollDate <= endDate; rollDate = rollDate.AddDays(7))
				weekHeaders.Add(GetWeekOfYear(rollDate).ToString() + "-" + rollDate.Year.ToString());
			// Must run before the headers are joined into the SQL, because its changes to the list
			// only take effect there.
			AddEndDateWeek(weekHeaders, beginDate, endDate);
			
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			var queryString = $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
			[{string.Join("],[", weekHeaders.ToArray())}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {hospitalIdCondition} {transactionTypeCondition}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", weekHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Counts transactions per user per day. An empty range, where beginDate is after endDate,
		/// leaves no headers, and the resulting "[]" column name makes SQL Server reject the query.
		/// </summary>
		private System.Data.DataTable GetUserTransactionCountsByDay(DateTime beginDate, DateTime endDate, string hospitalId, int? transactionTypeId = null) 
		{
			var dayHeaders = new List<string>();
			// Day headers, inclusive of both ends. They must keep the unpadded "M/d/yyyy" form
			// that the query builds from timedim.
			for (var rollDate = beginDate; rollDate <= endDate; rollDate = rollDate.AddDays(1))
				dayHeaders.Add(rollDate.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
			
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";
			var transactionTypeCondition = !transactionTypeId.HasValue ? string.Empty : " and f.TransactionTypeID = " + transactionTypeId;

			// The row grouping is name plus team, as in the other user reports. Each day cell is
			// the COUNT of that user's fact rows on that date.
			var queryString = $@"
SELECT LastName, FirstName, TeamDescription AS [Team],
			[{string.Join("],[", dayHeaders.ToArray())}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS TranCount,
		u.LastName,
		u.FirstName,
		d.TeamDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN UserDim u
		ON f.UserID = u.UserID
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {hospitalIdCondition} {transactionTypeCondition}
	) AS SourceTable
pivot(COUNT(TranCount) FOR [CombinedDate] IN (
			[{string.Join("],[", dayHeaders.ToArray())}]
			)) AS PivotTable
ORDER BY TeamDescription, LastName, FirstName";

			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				return tableResults;
			}
		}

		/// <summary>
		/// Same dispatch as GetUserTransactionCountsByTime, but over the fax indexing audit data.
		/// An unrecognised timeSlice returns an empty table with no columns.
		/// </summary>
		public System.Data.DataTable GetUserFaxIndexingCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalID, int? transactionTypeID = null)
		{
			// The parameters use the ID spelling but are passed straight through. Only the
			// presence of transactionTypeID matters to the builders.
			switch (timeSlice)
			{
				case "Days":
					return GetUserFaxIndexingCountsByDay(beginDate, endDate, hospitalID, transactionTypeID);
				case "Weeks":
					return GetUserFaxIndexingCountsByWeeks(beginDate, endDate, hospitalID, transactionTypeID);
				case "Months":
					return GetUserFaxIndexingCountsByMonths(beginDate, endDate, hospitalID, transactionTypeID);
				case "Years":
					return GetUserFaxIndexingCountsByYears(beginDate, endDate, hospitalID, transactionTypeID);
				default:
					return new System.Data.DataTable();
			}
		}

		/// <summary>
		/// Reads the aldavo audit tables rather than the warehouse fact table, counting audit rows
		/// with AuditEvent 100 per user and team. The filters and the hospital match use
		/// TeamMaster.HospitalID.
		/// </summary>
		private System.Data.DataTable GetUserFaxIndexingCountsByYears(DateTime beginDate, DateTime endDate, string hospitalID, int? transactionTypeID = null)
		{
			var yearHeaders = new List<string>();
			if (beginDate.Year == endDate.Year)
				yearHeaders.Add(beginDate.Year.ToString());
			else
			{
				for (var y = beginDate.Year; y <= endDate.Year; y++)
				{
					yearHeaders.Add(y.ToString());
				}
			}
			// hospitalID is bound under the anonymous-object name HospitalId, which matches the
			// @HospitalId placeholder.
			var hospitalIdCondition = string.IsNullOrEmpty(hospitalID) ? string.Empty : " and tm.HospitalID=@HospitalId";
			// Any non-null transactionTypeID narrows the rows to TranType 'FCI'. The numeric value
			// itself is never used here.
			var transactionTypeCondition = !transactionTypeID.HasValue ? string.Empty : " and v.TranType = 'FCI'";

			// The hospital filter here uses TeamMaster.HospitalID rather than
			// TeamDim.HospitalCode.
			var queryString = $@"SELECT IndexTeamName [Indexed For Team]
	,CalcFullName2 AS [User]
	,[{string.Join("],[", yearHeaders.ToArray())}]
FROM (
	SELECT YEAR(v.TranDate) AS Year
		,r.CalcFullName2
		,tm.Description AS IndexTeamName
		,COUNT(a.TrackingNumber) AS IndexCount
	FROM aldavo.dbo.auditing a
	INNER JOIN aldavo.dbo.rha r ON a.UserID = r.RHA_ID
	INNER JOIN aldavo.dbo.AldaVo v ON a.TrackingNumber = v.TrackNo
	INNER JOIN aldavo.dbo.TeamMaster tm ON v.TranTeam = tm.Team
	WHERE a.AuditEvent = 100
		AND tm.HospitalID NOT IN (
			'1234567'
			,'MCO'
			,'SC'
			) {hospitalIdCondition} {transactionTypeCondition}
		AND a.DateChanged >= @BeginDate and a.DateChanged <= @EndDate
	GROUP BY a.TrackingNumber
		,r.CalcFullName2
		,tm.Description
		,v.TranDate
	) AS SourceTable
pivot(SUM(IndexCount) FOR Year IN ([{string.Join("],[", yearHeaders.ToArray())}])) AS PivotTable
ORDER BY IndexTeamName
	,CalcFullName2
";

			// Unlike the team and user yearly reports, both full dates are bound here, because the
			// filter compares a.DateChanged against both ends.
			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalID }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				// DataTable.Load can copy read-only and not-null flags from the reader schema. The
				// loop below clears them on every column so callers can edit or blank cells
				// afterwards.
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				// Only properties of existing columns change, and the collection itself is not
				// changed, so enumerating it while assigning is allowed. Indexing by ColumnName
				// returns the same col object.
				foreach(System.Data.DataColumn col in tableResults.Columns){
					tableResults.Columns[col.ColumnName].ReadOnly = false;
					tableResults.Columns[col.ColumnName].AllowDBNull = true;
				}
				return tableResults;
			}
		}
		/// <summary>
		/// Sums fax-indexing audit counts per user and team per month, with the month key taken
		/// from v.TranDate and the range applied to a.DateChanged.
		/// </summary>
		private System.Data.DataTable GetUserFaxIndexingCountsByMonths(DateTime beginDate, DateTime endDate, string hospitalID, int? transactionTypeID = null)
		{
			var monthHeaders = new List<string>();
			// Same month-header rule: "M-yyyy", one per month from beginDate's month to endDate's
			// month inclusive.
			for (var rollDate = beginDate; DateUtilities.GetStartOfMonth(rollDate.Month, rollDate.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); rollDate = rollDate.AddMonths(1))
				monthHeaders.Add(rollDate.Month.ToString() + "-" + rollDate.Year.ToString());

			var hospitalIdCondition = string.IsNullOrEmpty(hospitalID) ? string.Empty : " and tm.HospitalID=@HospitalId";
			var transactionTypeCondition = !transactionTypeID.HasValue ? string.Empty : " and v.TranType = 'FCI'";

			// The key is CAST(MONTH(...)) + '-' + CAST(YEAR(...)) with no padding, the same
			// "M-yyyy" text as the C# headers. SUM leaves NULL in months with no indexing rows.
			var queryString = $@"SELECT IndexTeamName [Indexed For Team]
	,CalcFullName2 AS [User]
	,[{string.Join("],[", monthHeaders.ToArray())}]
FROM (
	SELECT CAST(MONTH(v.TranDate) as varchar(4)) + '-' + CAST(YEAR(v.TranDate) as varchar(4)) AS CombinedDate
		,r.CalcFullName2
		,tm.Description AS IndexTeamName
		,COUNT(a.TrackingNumber) AS IndexCount
	FROM aldavo.dbo.auditing a
	INNER JOIN aldavo.dbo.rha r ON a.UserID = r.RHA_ID
	INNER JOIN aldavo.dbo.AldaVo v ON a.TrackingNumber = v.TrackNo
	INNER JOIN aldavo.dbo.TeamMaster tm ON v.TranTeam = tm.Team
	WHERE a.AuditEvent = 100
		AND tm.HospitalID NOT IN (
			'1234567'
			,'MCO'
			,'SC'
			) {hospitalIdCondition} {transactionTypeCondition}
		AND a.DateChanged >= @BeginDate and a.DateChanged <= @EndDate
	GROUP BY a.TrackingNumber
		,r.CalcFullName2
		,tm.Description
		,v.TranDate
	) AS SourceTable
pivot(SUM(IndexCount) FOR CombinedDate IN ([{string.Join("],[", monthHeaders.ToArray())}])) AS PivotTable
ORDER BY IndexTeamName
	,CalcFullName2";

			// Both dates are bound in full, because the filter uses a.DateChanged on both ends.
			using (var connection = new SqlConnection(ConnectionString))
			using (var reader = connection.ExecuteReader(queryString, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalID }, commandTimeout: 360, commandType: System.Data.CommandType.Text))
			{
				var tableResults = new System.Data.DataTable();
				tableResults.Load(reader);
				// Same as the year version: this makes every column writable and nullable after
				// Load.
				foreach (System.Data.DataColumn col in tableResults.Columns)
				{
					tableResults.Columns[col.ColumnName].ReadOnly = false;
					tableResults.Columns[col.ColumnName].AllowDBNull = true;
				}
				return tableResults;
			}
		}
	}
}
