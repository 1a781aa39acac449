/*
 * Builds pivoted report tables from SQL Server: each method turns a date range into a list of
 * period labels (days, weeks, months or years), joins them into the bracketed column list of a
 * PIVOT query, splices optional hospital and direction or transaction-type filters into the SQL
 * text, and loads the result into a DataTable. The public ...ByTime methods pick the period
 * builder from a time-slice string. Fax page sums come from FaxFact joined to the time dimension
 * and to either a hospital or a team dimension, while the user indexing counts come from audit
 * rows. PIVOT only fills a column whose name equals a source value, so the labels built in C# must
 * match, character for character, the CombinedDate text the SQL builds. Every query runs on a new
 * connection from ConnectionString with a 360-second command timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Dapper;

using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Reports.DataAccess
{
	/// <summary>
	/// Reporting sits outside of the standard Business, Data Access, Service pattern.
	/// Reporting methods should directly make a call to this Data class and return a
	/// DataTable for use. Any reporting specific data updates should be handled
	/// through the ReportFiles.DataAccess.ReportsDataAccess class.
	/// </summary>
	internal partial class ReportWarehouseDataAccess
	{
		#region Methods

		/// <summary>
		/// Retrieves counts by user based on the date sent to grid format.
		/// </summary>
		/// <param name="beginDate">Beginning date for report.</param>
		/// <param name="endDate">End date for report.</param>
		/// <param name="hospitalID">Filter hospital.</param>
		/// <remarks>Data is being generated based on indexed date on auditing table</remarks>
		private DataTable GetUserFaxIndexingCountsByWeeks(DateTime beginDate, DateTime endDate, string hospitalID, int? transactionTypeID = null)
		{
			// Adds one "week-year" label per 7-day step from beginDate. For example, beginning on
			// day 1 and ending on day 10 of a month gives labels for day 1 and day 8 only, because
			// day 15 is past endDate. This means the week holding endDate is not certain to be in
			// the list when the loop ends.
			List<string> weeks = new List<string>();
			for (DateTime date = beginDate; date <= endDate; date = date.AddDays(7))
			{
				weeks.Add(GetWeekOfYear(date) + "-" + date.Year);
			}
			// Runs after the loop with the list and both bounds, and before the labels are joined
			// into the pivot column list below.
			AddEndDateWeek(weeks, beginDate, endDate);

			string hospitalFilter, transactionTypeFilter;

			// A null or empty hospital leaves out the team-hospital condition. @HospitalId is
			// still passed to the query, but the SQL only refers to it when this text is added.
			if (string.IsNullOrEmpty(hospitalID))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and tm.HospitalID=@HospitalId";

			// Only whether transactionTypeID has a value is tested. Any value limits rows to
			// transaction type 'FCI', and the number itself does not enter the query.
			if (transactionTypeID.HasValue)
				transactionTypeFilter = " and v.TranType = 'FCI'";
			else
				transactionTypeFilter = string.Empty;

			// {0} gets the labels joined with "],[", which the brackets around it complete. Weeks
			// 5 and 6 of year Y therefore become [5-Y],[6-Y] in both the SELECT list and the PIVOT
			// IN list. The inner query counts audit rows with event code 100 per tracking number,
			// user, team and TranDate, leaving out three hospital codes. Rows are picked by
			// a.DateChanged but placed in columns by the week and year of v.TranDate, so a count
			// whose TranDate is outside the listed weeks lands in no column.
			string query = string.Format(@"SELECT IndexTeamName [Indexed For Team]
	,CalcFullName2 AS [User]
	,[{0}]
FROM (
	SELECT CAST(DATEPART( wk, v.TranDate) as varchar(4)) + '-' + CAST(YEAR(v.TranDate) as varchar(4)) as [CombinedDate]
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
			) {1} {2}
		AND a.DateChanged >= @BeginDate and a.DateChanged <= @EndDate
	GROUP BY a.TrackingNumber
		,r.CalcFullName2
		,tm.Description
		,v.TranDate
	) AS SourceTable
pivot(SUM(IndexCount) FOR CombinedDate IN ([{0}])) AS PivotTable
ORDER BY IndexTeamName
	,CalcFullName2", string.Join("],[", weeks.ToArray()), hospitalFilter, transactionTypeFilter);

			// DataTable.Load reads every row before the reader and then the connection are
			// disposed, so the returned table needs no open connection.
			using (var connection = new SqlConnection(ConnectionString))
			{
				// The arguments after the parameter object are a null transaction, a command
				// timeout of 360 seconds and plain text command type.
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalID }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					//Allow null values for summary rows to be added
					foreach (DataColumn c in data.Columns)
					{
						// Load can copy read-only or non-nullable settings from the reader's
						// schema onto the columns. If those settings stayed, a caller adding rows
						// with empty cells would fail. Looking the column up by name returns the
						// same DataColumn as c.
						data.Columns[c.ColumnName].ReadOnly = false;
						data.Columns[c.ColumnName].AllowDBNull = true;
					}

					return data;
				}
			}

		}

		/// <summary>
		/// Uses the same pipeline as the weekly index counts, but with one pivot column per
		/// calendar day from beginDate through endDate.
		/// </summary>
		private DataTable GetUserFaxIndexingCountsByDay(DateTime beginDate, DateTime endDate, string hospitalID, int? transactionTypeID = null)
		{
			/// <remarks>Data is being generated based on indexed date on auditing table</remarks>

			List<string> dates = new List<string>();
			// The time of day on beginDate is kept at every step. If beginDate is at 10:00 and
			// endDate is at midnight, the last day's step is past endDate and that day gets no
			// column. If beginDate is after endDate, the list is empty.
			for (DateTime date = beginDate; date <= endDate; date = date.AddDays(1))
			{
				// Invariant "M/d/yyyy" gives no leading zeros, such as "7/3/Y" for the third of
				// month 7. This matches the CAST of MONTH, DAY and YEAR in the query, which also
				// has no padding.
				dates.Add(date.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
			}

			string hospitalFilter, transactionTypeFilter;

			if (string.IsNullOrEmpty(hospitalID))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and tm.HospitalID=@HospitalId";

			if (transactionTypeID.HasValue)
				transactionTypeFilter = " and v.TranType = 'FCI'";
			else
				transactionTypeFilter = string.Empty;

			// As in the weekly query, rows are picked by a.DateChanged while the column key comes
			// from v.TranDate. Counts per tracking number are summed by PIVOT into one row per
			// team and user.
			string query = string.Format(@"SELECT IndexTeamName [Indexed For Team]
	,CalcFullName2 AS [User]
	,[{0}]
FROM (
	SELECT CAST(MONTH(v.TranDate) as varchar(2)) + '/' + CAST(DAY(v.TranDate) as varchar(2)) + '/' + CAST(YEAR(v.TranDate) as varchar(4)) as [CombinedDate]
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
			) {1} {2}
		AND a.DateChanged >= @BeginDate and a.DateChanged <= @EndDate
	GROUP BY a.TrackingNumber
		,r.CalcFullName2
		,tm.Description
		,v.TranDate
	) AS SourceTable
pivot(SUM(IndexCount) FOR CombinedDate IN ([{0}])) AS PivotTable
ORDER BY IndexTeamName
	,CalcFullName2", string.Join("],[", dates.ToArray()), hospitalFilter, transactionTypeFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalID }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					//Allow null values for summary rows to be added
					foreach (DataColumn c in data.Columns)
					{
						data.Columns[c.ColumnName].ReadOnly = false;
						data.Columns[c.ColumnName].AllowDBNull = true;
					}

					return data;
				}
			}
		}

		#region Hospital
		/// <summary>
		/// The match is exact and case-sensitive on "Days", "Weeks", "Months" and "Years". Any
		/// other value, null included, returns an empty DataTable with no columns instead of
		/// throwing.
		/// </summary>
		public DataTable GetHospitalFaxPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, String hospitalId, string faxDirection)
		{
			switch (timeSlice)
			{
				case "Days":
					return GetHospitalFaxPageSumByDay(beginDate, endDate, hospitalId, faxDirection);
				case "Weeks":
					return GetHospitalFaxPageSumByWeeks(beginDate, endDate, hospitalId, faxDirection);
				case "Months":
					return GetHospitalFaxPageSumByMonths(beginDate, endDate, hospitalId, faxDirection);
				case "Years":
					return GetHospitalFaxPageSumByYears(beginDate, endDate, hospitalId, faxDirection);
				default:
					return new DataTable();
			}
		}

		/// <summary>
		/// Builds one column per calendar year, with one row per hospital description.
		/// </summary>
		private DataTable GetHospitalFaxPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
		{
			// get the year range of the search and build the year string
			var years = new List<string>();
			// The single-year branch gives the same one label that the loop would give. If
			// beginDate's year is later than endDate's, the loop adds nothing and the list is
			// empty.
			if (beginDate.Year == endDate.Year) { years.Add(beginDate.Year.ToString()); }
			else
			{
				for (var date = beginDate.Year; date <= endDate.Year; date = date + 1)
				{
					years.Add(date.ToString());
				}
			}

			// set filter variables
			string hospitalFilter, faxDirectionFilter;
			// Hospital reports filter on h.HospitalCode of the hospital dimension. Group and team
			// reports filter on the team dimension instead.
			if (string.IsNullOrEmpty(hospitalId)) hospitalFilter = string.Empty;
			else hospitalFilter = " and h.HospitalCode=@HospitalId";

			// Null, empty or "Both Directions" adds no condition, and "Inbound" keeps received
			// faxes. Every other string, misspellings included, keeps only faxes that were not
			// received.
			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
				{
					faxDirectionFilter = " AND f.IsReceived = 1";
				}
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// setup query and insert variables
			var query = string.Format(@"
SELECT HospitalDescription AS [Hospital],
	[{0}]
FROM (
	SELECT t.Year,
		f.FaxPageCount,
		h.HospitalDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} {2} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", years.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				// BeginDate is passed as the integer year because the SQL compares it with t.Year.
				// No EndDate is sent, because this query has no upper bound parameter.
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate.Year, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}

		private DataTable GetHospitalFaxPageSumByMonths(DateTime beginDate, DateTime endDate, string hospitalId,
			string faxDirection)
		{
			// The loop compares the values DateUtilities.GetStartOfMonth returns for the current
			// step and for endDate. For example, beginning on the 20th of month 1 and ending on
			// the 5th of month 3 still lists months 1, 2 and 3. AddMonths clamps the day to the
			// month's length, so a day 31 can drop to 30 or 28, but each step still moves forward
			// by exactly one month.
			List<string> months = new List<string>();
			for (DateTime date = beginDate;
				DateUtilities.GetStartOfMonth(date.Month, date.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year);
				date = date.AddMonths(1))
			{
				// Labels have no leading zero, such as "3-Y". This matches CAST(t.Month as
				// varchar(4)) + '-' + year in the query.
				months.Add(date.Month + "-" + date.Year);
			}

			string hospitalFilter, faxDirectionFilter;

			if (string.IsNullOrEmpty(hospitalId))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and h.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
					faxDirectionFilter = " AND f.IsReceived = 1";
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// Unlike the yearly query, rows are bounded on both sides by t.Date against the full
			// begin and end DateTime values. Months outside the label list therefore never reach
			// the pivot.
			var query = string.Format(@"
SELECT HospitalDescription AS [Hospital],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		h.HospitalDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} {2}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", months.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				// Both bounds are passed as DateTime parameters, together with the hospital code,
				// which the SQL only uses when the hospital filter is present.
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}

		/// <summary>
		/// Builds weekly hospital page sums. The labels come from GetWeekOfYear in C#, but the SQL
		/// key comes from t.WeekOfYear of the time dimension, so the two numberings must agree for
		/// sums to show.
		/// </summary>
		private DataTable GetHospitalFaxPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
		{
			List<string> weeks = new List<string>();
			for (DateTime date = beginDate; date <= endDate; date = date.AddDays(7))
			{
				weeks.Add(GetWeekOfYear(date) + "-" + date.Year);
			}
			AddEndDateWeek(weeks, beginDate, endDate);

			string hospitalFilter, faxDirectionFilter;

			if (string.IsNullOrEmpty(hospitalId))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and h.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
					faxDirectionFilter = " AND f.IsReceived = 1";
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// The key is t.WeekOfYear and t.Year joined with '-'. A week that crosses a year end
			// is split into two keys, and a label only matches the part whose year equals the year
			// of the stepped date.
			var query = string.Format(@"
SELECT HospitalDescription AS [Hospital],
			[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		h.HospitalDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} {2}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", weeks.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}

		}

		/// <summary>
		/// Builds daily hospital page sums. The "M/d/yyyy" labels must match the unpadded
		/// month/day/year text built from timedim below.
		/// </summary>
		private DataTable GetHospitalFaxPageSumByDay(DateTime beginDate, DateTime endDate, String hospitalId, string faxDirection)
		{
			List<string> dates = new List<string>();
			for (DateTime date = beginDate; date <= endDate; date = date.AddDays(1))
			{
				dates.Add(date.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
			}

			string hospitalFilter, faxDirectionFilter;

			if (string.IsNullOrEmpty(hospitalId))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and h.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
					faxDirectionFilter = " AND f.IsReceived = 1";
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// CAST of t.Month, t.Day and t.Year with no padding gives text such as "7/3/Y", the
			// same shape as the invariant labels above.
			var query = string.Format(@"
SELECT HospitalDescription AS [Hospital],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		h.HospitalDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	where h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} {2}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY HospitalDescription", string.Join("],[", dates.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}

		#endregion Hospital

		#region Group

		/// <summary>
		/// Dispatches the same way as the hospital version: an unknown or null timeSlice returns an
		/// empty DataTable.
		/// </summary>
		public DataTable GetGroupFaxPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
		{
			switch (timeSlice)
			{
				case "Days":
					return GetGroupFaxPageSumByDay(beginDate, endDate, hospitalId, faxDirection);
				case "Weeks":
					return GetGroupFaxPageSumByWeeks(beginDate, endDate, hospitalId, faxDirection);
				case "Months":
					return GetGroupFaxPageSumByMonths(beginDate, endDate, hospitalId, faxDirection);
				case "Years":
					return GetGroupFaxPageSumByYears(beginDate, endDate, hospitalId, faxDirection);
				default:
					return new DataTable();
			}
		}

		/// <summary>
		/// Totals pages per department group, one column per year. Only a lower year bound applies,
		/// as in the hospital yearly query.
		/// </summary>
		private DataTable GetGroupFaxPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
		{
			// get the year range of the search and build the year string
			var years = new List<string>();
			if (beginDate.Year == endDate.Year) { years.Add(beginDate.Year.ToString()); }
			else
			{
				for (var date = beginDate.Year; date <= endDate.Year; date = date + 1)
				{
					years.Add(date.ToString());
				}
			}

			// set filter variables
			string hospitalFilter, faxDirectionFilter;
			// The hospital code is checked on TeamDim d, so the filter applies through the team
			// each fax row is linked to.
			if (string.IsNullOrEmpty(hospitalId)) hospitalFilter = string.Empty;
			else hospitalFilter = " and d.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
				{
					faxDirectionFilter = " AND f.IsReceived = 1";
				}
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// setup query and insert variables
			var query = string.Format(@"
SELECT GroupDescription AS [Department Group],
	[{0}]
FROM (
	SELECT t.Year,
		f.FaxPageCount,
        ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
    FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} {2} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", years.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				// BeginDate is again sent as an integer year to compare with t.Year.
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate.Year, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}

		/// <summary>
		/// Builds monthly department-group sums. The month labels come from the same start-of-month
		/// loop as the hospital monthly report.
		/// </summary>
		private DataTable GetGroupFaxPageSumByMonths(DateTime beginDate, DateTime endDate,
			string hospitalId, string faxDirection)
		{
			List<string> months = new List<string>();
			for (DateTime date = beginDate;
				DateUtilities.GetStartOfMonth(date.Month, date.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year);
				date = date.AddMonths(1))
			{
				months.Add(date.Month + "-" + date.Year);
			}

			string hospitalFilter, faxDirectionFilter;

			if (string.IsNullOrEmpty(hospitalId))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and d.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
					faxDirectionFilter = " AND f.IsReceived = 1";
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// The t.Date bounds sit before the filters here, but the WHERE clause is an AND of all
			// conditions, so the order does not change the result.
			var query = string.Format(@"
SELECT GroupDescription AS [Department Group],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
    ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
    FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} {2} and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", months.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}

		/// <summary>
		/// Builds weekly department-group sums. The week labels come from GetWeekOfYear plus
		/// AddEndDateWeek, as in the other weekly reports.
		/// </summary>
		private DataTable GetGroupFaxPageSumByWeeks(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
		{
			List<string> weeks = new List<string>();
			for (DateTime date = beginDate; date <= endDate; date = date.AddDays(7))
			{
				weeks.Add(GetWeekOfYear(date) + "-" + date.Year);
			}
			AddEndDateWeek(weeks, beginDate, endDate);

			string hospitalFilter, faxDirectionFilter;

			if (string.IsNullOrEmpty(hospitalId))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and d.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
					faxDirectionFilter = " AND f.IsReceived = 1";
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// The key is t.WeekOfYear and t.Year from the time dimension. Teams that resolve to
			// the same department or team name merge into one row.
			var query = string.Format(@"
SELECT GroupDescription AS [Department Group],
			[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} {2}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", weeks.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}

		}

		/// <summary>
		/// Builds daily department-group sums, with one column for each day from beginDate through
		/// endDate.
		/// </summary>
		private DataTable GetGroupFaxPageSumByDay(DateTime beginDate, DateTime endDate, String hospitalId, string faxDirection)
		{
			List<string> dates = new List<string>();
			for (DateTime date = beginDate; date <= endDate; date = date.AddDays(1))
			{
				dates.Add(date.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
			}

			string hospitalFilter, faxDirectionFilter;

			if (string.IsNullOrEmpty(hospitalId))
				hospitalFilter = string.Empty;
			else
				hospitalFilter = " and d.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
					faxDirectionFilter = " AND f.IsReceived = 1";
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// The day key text must match the invariant "M/d/yyyy" labels, or the column stays
			// null for every group.
			var query = string.Format(@"
SELECT GroupDescription AS [Department Group],
			[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		f.FaxPageCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') and t.Date >= @BeginDate and t.Date <= @EndDate {1} {2}
	) AS SourceTable
pivot(sum(FaxPageCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", dates.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}

		#endregion Group

		#region Team
		/// <summary>
		/// Dispatches team-level page sums by timeSlice. Any value other than the four exact
		/// strings returns an empty DataTable.
		/// </summary>
		public DataTable GetTeamFaxPageSumByTime(string timeSlice, DateTime beginDate, DateTime endDate, String hospitalId, string faxDirection)
		{
			switch (timeSlice)
			{
				case "Days":
					return GetTeamFaxPageSumByDay(beginDate, endDate, hospitalId, faxDirection);
				case "Weeks":
					return GetTeamFaxPageSumByWeeks(beginDate, endDate, hospitalId, faxDirection);
				case "Months":
					return GetTeamFaxPageSumByMonths(beginDate, endDate, hospitalId, faxDirection);
				case "Years":
					return GetTeamFaxPageSumByYears(beginDate, endDate, hospitalId, faxDirection);
				default:
					return new DataTable();
			}
		}

		/// <summary>
		/// Totals pages per team description, one column per year, starting from beginDate's year.
		/// </summary>
		private DataTable GetTeamFaxPageSumByYears(DateTime beginDate, DateTime endDate, string hospitalId, string faxDirection)
		{
			// get the year range of the search and build the year string
			var years = new List<string>();
			if (beginDate.Year == endDate.Year) { years.Add(beginDate.Year.ToString()); }
			else
			{
				for (var date = beginDate.Year; date <= endDate.Year; date = date + 1)
				{
					years.Add(date.ToString());
				}
			}

			// set filter variables
			string hospitalFilter, faxDirectionFilter;
			if (string.IsNullOrEmpty(hospitalId)) hospitalFilter = string.Empty;
			else hospitalFilter = " and d.HospitalCode=@HospitalId";

			if (string.IsNullOrEmpty(faxDirection) || faxDirection == "Both Directions")
				faxDirectionFilter = string.Empty;
			else
			{
				if (faxDirection == "Inbound")
				{
					faxDirectionFilter = " AND f.IsReceived = 1";
				}
				else
				{
					faxDirectionFilter = " AND f.IsReceived = 0";
				}
			}

			// setup query and insert variables
			var query = string.Format(@"
SELECT TeamDescription AS [Team],
	[{0}]
FROM (
	SELECT t.Year,
		f.FaxPageCount,
		d.TeamDescription
	FROM FaxFact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	where d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') {1} {2} AND t.Year >= @BeginDate
	) AS SourceTable
pivot(sum(FaxPageCount) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY TeamDescription", string.Join("],[", years.ToArray()), hospitalFilter, faxDirectionFilter);

			using (var connection = new SqlConnection(ConnectionString))
			{
				// Passes beginDate.Year as @BeginDate and the hospital code. The reader is fully
				// loaded into the table before both disposables close.
				using (var reader = connection.ExecuteReader(query, new { BeginDate = beginDate.Year, HospitalId = hospitalId }, null, 360, CommandType.Text))
				{
					var data = new DataTable();
					data.Load(reader);

					return data;
				}
			}
		}
		#endregion Team
		#endregion Methods
	}
}
