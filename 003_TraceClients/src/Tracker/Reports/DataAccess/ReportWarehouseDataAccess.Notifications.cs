/*
 * Builds pivoted count reports from the reporting warehouse and returns each one as a DataTable.
 * The notification reports count notifications per sending user, receiving group or receiving
 * user, bucketed by day, week, month or year. The public ByTime methods switch on a time-slice
 * string and hand off to a private per-bucket method. Each bucket method first lists the expected
 * bucket labels in C#, then splices them into a SQL PIVOT IN list; the SQL builds the same labels
 * from TimeDim, so the pivot columns line up with the data. The transaction reports pivot per
 * hospital or department group over transaction type IDs, shifting those IDs when
 * IsZeroIndexedTranTypes is set.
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
        /// Month-bucketed counts of notifications sent, one row per sender's name and home team.
        /// The loop passes only month and year to DateUtilities.GetStartOfMonth, so the day of
        /// beginDate never stops endDate's month from being included. For example, begin 2023-11-15
        /// and end 2024-01-03 give the labels "11-2023", "12-2023" and "1-2024". beginDate's month
        /// must be no later than endDate's, or the list stays empty and the IN list has no columns.
        /// </summary>
        private DataTable GetUserNotificationSentCountsByMonths(DateTime beginDate, DateTime endDate)
        {
            var listOfMonthAndYears = new List<string>();
            var initialMonth = new DateTime();
            for (initialMonth = beginDate; DateUtilities.GetStartOfMonth(initialMonth.Month, initialMonth.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); initialMonth = initialMonth.AddMonths(1))
            {
                // Neither side pads with zeros: the SQL casts t.Month and t.Year to build "3-2024"
                // the same way. Changing this to a padded format such as "MM" would make every
                // pivot column match no rows, so every count would come out as 0.
                listOfMonthAndYears.Add(initialMonth.Month.ToString() + "-" + initialMonth.Year.ToString());
            }

            // The join separator adds "],[" between labels, and the template supplies the outer
            // brackets, so ["11-2023","12-2023"] becomes [11-2023],[12-2023]. The same list fills
            // both the SELECT and the IN, so the output columns are exactly the labels in
            // chronological order. PIVOT COUNT adds up the constant NotifyCount rows for each
            // LastName, FirstName and Team combination, and a bucket with no rows shows 0.
            var sql = string.Format(@"
SELECT LastName, FirstName, Team,
	[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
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
	where r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", listOfMonthAndYears.ToArray()));

            // Each report opens its own connection. Dapper opens the closed connection for the
            // reader, and the nested using blocks dispose the reader and the connection once the
            // table has been filled. The 360-second timeout allows for large date ranges.
            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    // Load reads every row before the reader is disposed, so the returned table
                    // holds no link to the database. Its column names are the pivot labels.
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Year-bucketed counts of notifications sent. Only the years of the two dates matter: any
        /// date in 2022 through any date in 2024 gives the columns "2022", "2023" and "2024", and
        /// each year is counted in full.
        /// </summary>
        private DataTable GetUserNotificationSentCountsByYears(DateTime beginDate, DateTime endDate)
        {
            var listOfYears = new List<string>();
            if (beginDate.Year == endDate.Year)
            {
                listOfYears.Add(beginDate.Year.ToString());
            }
            else
            {
                for (int i = beginDate.Year; i <= endDate.Year; i++)
                {
                    listOfYears.Add(i.ToString());
                }
            }
            // Here the pivot keys on the integer t.Year, so the bracketed labels are compared as
            // year values. The WHERE clause sets only a lower bound, and rows from years after
            // endDate are dropped because their year is not in the IN list.
            var sql = string.Format(@"
SELECT LastName, FirstName, Team,
	[{0}]
FROM (
	SELECT t.Year,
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
	where t.Year >= @BeginDate and r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567')
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", listOfYears.ToArray())); ;

            using (var connection = new SqlConnection(ConnectionString))
            {
                // BeginDate is bound to the year number rather than the date, because the query
                // compares it with t.Year.
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate.Year }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Routes a group-received report by an exact, case-sensitive slice name. Any other value,
        /// including null, returns an empty DataTable with no columns rather than throwing.
        /// </summary>
        public DataTable GetGroupNotificationCountsReceievedByTime(string timeSlice, DateTime beginDate, DateTime endDate)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetGroupNotificationReceivedCountsByDay(beginDate, endDate);
                case "Weeks":
                    return GetGroupNotificationReceivedCountsByWeeks(beginDate, endDate);
                case "Months":
                    return GetGroupNotificationReceivedCountsByMonths(beginDate, endDate);
                case "Years":
                    return GetGroupNotificationReceivedCountsByYears(beginDate, endDate);
                default:
                    return new DataTable();
            }
        }

        /// <summary>
        /// Day-bucketed counts of notifications received by each recipient group. The loop compares
        /// full DateTime values, including the time of day. With begin at 09:00 on the 1st and end
        /// at 00:00 on the 3rd, only the 1st and 2nd get columns, and rows dated the 3rd still pass
        /// the WHERE clause but fall outside the pivot.
        /// </summary>
        private DataTable GetGroupNotificationReceivedCountsByDay(DateTime beginDate, DateTime endDate)
        {
            var daysBetweenDates = new List<string>();
            var beginDateIndex = beginDate;
            while (beginDateIndex <= endDate)
            {
                // The invariant culture matters because "/" in a custom format is the culture's
                // date separator. Under a culture that uses ".", the label would read "3.5.2024"
                // and would not match the SQL's CAST of Month/Day/Year, which gives "3/5/2024".
                daysBetweenDates.Add(beginDateIndex.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                beginDateIndex = beginDateIndex.AddDays(1);
            }

            // Groups are joined through the recipient group ID, and the listed group codes are
            // filtered out. The single non-pivoted column, GroupDescription, sets the rows, and it
            // is renamed Team in the output.
            var sql = string.Format(@"
SELECT GroupDescription AS [Team],
	[{0}]
FROM (
	SELECT CAST(t.Month as varchar(2)) + '/' + CAST(t.Day as varchar(2)) + '/' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS NotifyCount,
		d.GroupDescription
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN GroupDim d
		ON f.GroupID_Recipient = d.GroupID
	where d.GroupCode NOT IN ('TWSG', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", daysBetweenDates.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Week-bucketed counts of notifications received per group. The loop labels only the dates
        /// beginDate plus multiples of seven days, so endDate's own week is labeled only if one of
        /// those dates falls in it. The list is then passed to AddEndDateWeek along with both
        /// dates.
        /// </summary>
        private DataTable GetGroupNotificationReceivedCountsByWeeks(DateTime beginDate, DateTime endDate)
        {
            var weeksBetweenDates = new List<string>();
            var beginDateIndex = beginDate;
            while (beginDateIndex <= endDate)
            {
                // A label is the week number from GetWeekOfYear, a hyphen, then the calendar year
                // of the stepped date. It matches only when that numbering agrees with
                // TimeDim.WeekOfYear and TimeDim.Year for the same day.
                weeksBetweenDates.Add(GetWeekOfYear(beginDateIndex).ToString() + "-" + beginDateIndex.Year.ToString());
                beginDateIndex = beginDateIndex.AddDays(7);
            }
            AddEndDateWeek(weeksBetweenDates, beginDate, endDate);

            var sql = string.Format(@"
SELECT GroupDescription AS [Team],
	[{0}]
FROM (
	SELECT CAST(t.WeekOfYear as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS NotifyCount,
		d.GroupDescription
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN GroupDim d
		ON f.GroupID_Recipient = d.GroupID
	where d.GroupCode NOT IN ('TWSG', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", weeksBetweenDates.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Month-bucketed counts of notifications received per group. It uses the same month
        /// enumeration and "M-yyyy" labels as the sent-by-user month report, so a change to the
        /// label format has to be made in every month method together.
        /// </summary>
        private DataTable GetGroupNotificationReceivedCountsByMonths(DateTime beginDate, DateTime endDate)
        {
            var listOfMonthAndYears = new List<string>();
            var initialMonth = new DateTime();
            for (initialMonth = beginDate; DateUtilities.GetStartOfMonth(initialMonth.Month, initialMonth.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); initialMonth = initialMonth.AddMonths(1))
            {
                listOfMonthAndYears.Add(initialMonth.Month.ToString() + "-" + initialMonth.Year.ToString());
            }

            var sql = string.Format(@"
SELECT GroupDescription AS [Team],
	[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS NotifyCount,
		d.GroupDescription
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN GroupDim d
		ON f.GroupID_Recipient = d.GroupID
	where d.GroupCode NOT IN ('TWSG', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", listOfMonthAndYears.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Year-bucketed counts of notifications received per group. Whole years from
        /// beginDate.Year to endDate.Year become the columns.
        /// </summary>
        private DataTable GetGroupNotificationReceivedCountsByYears(DateTime beginDate, DateTime endDate)
        {
            var listOfYears = new List<string>();
            if (beginDate.Year == endDate.Year)
            {
                listOfYears.Add(beginDate.Year.ToString());
            }
            else
            {
                for (int i = beginDate.Year; i <= endDate.Year; i++)
                {
                    listOfYears.Add(i.ToString());
                }
            }
            // The lower bound is the only date filter, so later years survive the WHERE clause and
            // are then discarded by the IN list.
            var sql = string.Format(@"
SELECT GroupDescription AS [Team],
	[{0}]
FROM (
	SELECT t.Year,
		1 AS NotifyCount,
		d.GroupDescription
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN GroupDim d
		ON f.GroupID_Recipient = d.GroupID
	where d.GroupCode NOT IN ('TWSG', '1234567') and t.Year >= @BeginDate
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY GroupDescription", string.Join("],[", listOfYears.ToArray())); ;

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate.Year }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Routes a user-received report by an exact, case-sensitive slice name, with an empty
        /// column-less DataTable for any unmatched value. It mirrors the group dispatcher above.
        /// </summary>
        public DataTable GetUserNotificationReceievedCountsByTime(string timeSlice, DateTime beginDate, DateTime endDate)
        {
            switch (timeSlice)
            {
                case "Days":
                    return GetUserNotificationReceivedCountsByDay(beginDate, endDate);
                case "Weeks":
                    return GetUserNotificationReceivedCountsByWeeks(beginDate, endDate);
                case "Months":
                    return GetUserNotificationReceivedCountsByMonths(beginDate, endDate);
                case "Years":
                    return GetUserNotificationReceivedCountsByYears(beginDate, endDate);
                default:
                    return new DataTable();
            }
        }

        /// <summary>
        /// Day-bucketed counts of notifications received, per recipient user. It joins UserDim on
        /// the recipient ID rather than the sender ID and excludes the listed home-team and
        /// hospital codes. The same invariant "M/d/yyyy" labels are used, with the same time-of-day
        /// rule for the last day.
        /// </summary>
        private DataTable GetUserNotificationReceivedCountsByDay(DateTime beginDate, DateTime endDate)
        {
            var daysBetweenDates = new List<string>();
            var beginDateIndex = beginDate;
            while (beginDateIndex <= endDate)
            {
                // This must produce the same unpadded month/day/year text as the SQL CAST
                // expression below, or the column counts stay at 0.
                daysBetweenDates.Add(beginDateIndex.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                beginDateIndex = beginDateIndex.AddDays(1);
            }

            var sql = string.Format(@"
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
		ON f.UserID_Recipient = u.UserID
	INNER JOIN Aldavo.dbo.RHA r
		ON u.RhaID = r.RHA_ID
	INNER JOIN Aldavo.dbo.TeamMaster team
		ON r.HomeTeam = team.Team
	where r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", daysBetweenDates.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Week-bucketed counts of notifications received per user. It uses the same seven-day
        /// stepping and AddEndDateWeek call as the group week report.
        /// </summary>
        private DataTable GetUserNotificationReceivedCountsByWeeks(DateTime beginDate, DateTime endDate)
        {
            var weeksBetweenDates = new List<string>();
            var beginDateIndex = beginDate;
            while (beginDateIndex <= endDate)
            {
                weeksBetweenDates.Add(GetWeekOfYear(beginDateIndex).ToString() + "-" + beginDateIndex.Year.ToString());
                beginDateIndex = beginDateIndex.AddDays(7);
            }
            AddEndDateWeek(weeksBetweenDates, beginDate, endDate);

            var sql = string.Format(@"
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
		ON f.UserID_Recipient = u.UserID
	INNER JOIN Aldavo.dbo.RHA r
		ON u.RhaID = r.RHA_ID
	INNER JOIN Aldavo.dbo.TeamMaster team
		ON r.HomeTeam = team.Team
	where r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", weeksBetweenDates.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Month-bucketed counts of notifications received per user. The whole of endDate's month
        /// is labeled, while t.Date is still bounded by the exact begin and end dates.
        /// </summary>
        private DataTable GetUserNotificationReceivedCountsByMonths(DateTime beginDate, DateTime endDate)
        {
            var listOfMonthAndYears = new List<string>();
            var initialMonth = new DateTime();
            for (initialMonth = beginDate; DateUtilities.GetStartOfMonth(initialMonth.Month, initialMonth.Year) <= DateUtilities.GetStartOfMonth(endDate.Month, endDate.Year); initialMonth = initialMonth.AddMonths(1))
            {
                listOfMonthAndYears.Add(initialMonth.Month.ToString() + "-" + initialMonth.Year.ToString());
            }

            var sql = string.Format(@"
SELECT LastName, FirstName, Team,
	[{0}]
FROM (
	SELECT CAST(t.Month as varchar(4)) + '-' + CAST(t.Year as varchar(4)) as [CombinedDate],
		1 AS NotifyCount,
		u.FirstName,
		u.LastName,
		team.[Description] as Team
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN UserDim u
		ON f.UserID_Recipient = u.UserID
	INNER JOIN Aldavo.dbo.RHA r
		ON u.RhaID = r.RHA_ID
	INNER JOIN Aldavo.dbo.TeamMaster team
		ON r.HomeTeam = team.Team
	where r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567') and t.Date >= @BeginDate and t.Date <= @EndDate
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR [CombinedDate] IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", listOfMonthAndYears.ToArray()));

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Year-bucketed counts of notifications received per user, keyed on the integer t.Year
        /// with beginDate.Year as the only lower bound.
        /// </summary>
        private DataTable GetUserNotificationReceivedCountsByYears(DateTime beginDate, DateTime endDate)
        {
            var listOfYears = new List<string>();
            if (beginDate.Year == endDate.Year)
            {
                listOfYears.Add(beginDate.Year.ToString());
            }
            else
            {
                for (int i = beginDate.Year; i <= endDate.Year; i++)
                {
                    listOfYears.Add(i.ToString());
                }
            }
            var sql = string.Format(@"
SELECT LastName, FirstName, Team,
	[{0}]
FROM (
	SELECT t.Year,
		1 AS NotifyCount,
		u.FirstName,
		u.LastName,
		team.[Description] as Team
	FROM NotificationFact f
	INNER JOIN TimeDim t
		ON t.TimeID = f.TimeID_Sent
	INNER JOIN UserDim u
		ON f.UserID_Recipient = u.UserID
	INNER JOIN Aldavo.dbo.RHA r
		ON u.RhaID = r.RHA_ID
	INNER JOIN Aldavo.dbo.TeamMaster team
		ON r.HomeTeam = team.Team
	where t.Year >= @BeginDate and r.HomeTeam <> '1234567' and team.HospitalID NOT IN ('MCO', 'SC', '1234567')
	) AS SourceTable
pivot(COUNT(NotifyCount) FOR Year IN (
			[{0}]
			)) AS PivotTable
ORDER BY Team, LastName, FirstName", string.Join("],[", listOfYears.ToArray())); ;

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate.Year }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        public DataTable GetHospitalTransactionCountsProduct(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var hospitalFilter = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and h.HospitalCode=@HospitalId";
            
            // The IN list and pivotCols must stay aligned one for one: each type ID in tranTypes
            // needs exactly one aliased entry in pivotCols. A type ID missing from the list is
            // left out of the pivot. Adding a type means editing both strings in both branches.
            var tranTypes = @"[1],
			[2],
			[3],
			[4],
			[5],
			[6],
			[7],
			[8],
			[9],
			[10],
            [11]";

            var pivotCols = @"[1] AS [PixCert],
    [2] AS[Trace Voice On - Demand],
	[3] AS[Trace Voice Face - to - Face],
	[4] AS[Trace Voice Auto - Record],
	[5] AS[Trace Voice Anywhere],
	[6] AS[AldaVo],
	[7] AS[Fax Outbound],
	[8] AS[Fax Paper],
	[9] AS[Fax Inbound],
	[10] AS[Document],
    [11] AS [Audio Import]";
            // When the flag is true, the eleven IDs shift down by one (0 to 10 instead of 1 to
            // 11), so the output keeps the same column names. For example, type ID 0 is then
            // counted under the first column instead of ID 1.
            if (IsZeroIndexedTranTypes)
            {
                tranTypes = @"[0],
            [1],
			[2],
			[3],
			[4],
			[5],
			[6],
			[7],
			[8],
			[9],
			[10]";
                pivotCols = @"[0] AS [PixCert],
    [1] AS[Trace Voice On - Demand],
	[2] AS[Trace Voice Face - to - Face],
	[3] AS[Trace Voice Auto - Record],
	[4] AS[Trace Voice Anywhere],
	[5] AS[AldaVo],
	[6] AS[Fax Outbound],
	[7] AS[Fax Paper],
	[8] AS[Fax Inbound],
	[9] AS[Document],
    [10] AS [Audio Import]";
            }
            // The query is built by concatenation rather than string.Format, so the brackets in
            // pivotCols and tranTypes need no escaping. The result has a Hospital column plus the
            // eleven aliased count columns, sorted by hospital description.
            var sql = @"
SELECT HospitalDescription AS [Hospital],
	" + pivotCols + @"
FROM (
	SELECT tt.transactiontypeid,
		1 AS TranCount,
		h.HospitalDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN HospitalDim h
		ON f.HospitalID = h.HospitalID
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE h.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.[Date] >= @BeginDate AND t.[Date] <= @EndDate " + hospitalFilter + @"
	) AS SourceTable
pivot(COUNT(TranCount) FOR transactiontypeid IN (
			" + tranTypes + @"
			)) AS PivotTable
ORDER BY HospitalDescription";

            using (var connection = new SqlConnection(ConnectionString))
            {
                // HospitalId is always bound, but the query refers to it only when hospitalFilter
                // added the clause.
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Counts transactions per department group and transaction type. Here the hospital filter
        /// is applied to TeamDim's HospitalCode rather than to a hospital dimension.
        /// </summary>
        public DataTable GetGroupTransactionCountsProduct(DateTime beginDate, DateTime endDate, string hospitalId)
        {
            var hospitalFilter = string.IsNullOrEmpty(hospitalId) ? string.Empty : " and d.HospitalCode=@HospitalId";

            var tranTypes = @"[1],
			[2],
			[3],
			[4],
			[5],
			[6],
			[7],
			[8],
			[9],
			[10],
            [11]";

            var pivotCols = @"[1] AS [PixCert],
    [2] AS[Trace Voice On - Demand],
	[3] AS[Trace Voice Face - to - Face],
	[4] AS[Trace Voice Auto - Record],
	[5] AS[Trace Voice Anywhere],
	[6] AS[AldaVo],
	[7] AS[Fax Outbound],
	[8] AS[Fax Paper],
	[9] AS[Fax Inbound],
	[10] AS[Document],
    [11] AS [Audio Import]";

            if (IsZeroIndexedTranTypes)
            {
                tranTypes = @"[0],
            [1],
			[2],
			[3],
			[4],
			[5],
			[6],
			[7],
			[8],
			[9],
			[10]";
                pivotCols = @"[0] AS [PixCert],
    [1] AS[Trace Voice On - Demand],
	[2] AS[Trace Voice Face - to - Face],
	[3] AS[Trace Voice Auto - Record],
	[4] AS[Trace Voice Anywhere],
	[5] AS[AldaVo],
	[6] AS[Fax Outbound],
	[7] AS[Fax Paper],
	[8] AS[Fax Inbound],
	[9] AS[Document],
    [10] AS [Audio Import]";
            }
            // GroupDescription is the department name for the team's code, falling back to
            // TeamDescription when no department matches. Because PIVOT groups on this value,
            // teams in the same department merge into one row. The correlated subquery must return
            // at most one row per team code, or SQL Server raises an error.
            var sql = @"
SELECT GroupDescription AS [Department Group],
	" + pivotCols + @"
FROM (
	SELECT tt.transactiontypeid,
		1 AS TranCount,
		ISNULL((SELECT DepartmentName FROM Aldavo.dbo.DepartmentMaster dm INNER JOIN Aldavo.dbo.TeamMaster tm ON dm.DepartmentID = tm.DepartmentID WHERE tm.Team = d.TeamCode), d.TeamDescription) AS GroupDescription
	FROM transactionfact f
	INNER JOIN timedim t
		ON f.timeid = t.timeid
	INNER JOIN TeamDim d
		ON f.teamid = d.teamid
	INNER JOIN TransactionTypeDim tt
		ON tt.transactiontypeid = f.transactiontypeid
	WHERE d.HospitalCode NOT IN ('1234567', 'MCO', 'SC') AND t.[Date] >= @BeginDate AND t.[Date] <= @EndDate " + hospitalFilter + @"
	) AS SourceTable
pivot(COUNT(TranCount) FOR transactiontypeid IN (
			" + tranTypes + @"
			)) AS PivotTable
ORDER BY GroupDescription";

            using (var connection = new SqlConnection(ConnectionString))
            {
                using (var rdr = connection.ExecuteReader(sql, new { BeginDate = beginDate, EndDate = endDate, HospitalId = hospitalId }, commandTimeout: 360, commandType: CommandType.Text))
                {
                    var dt = new DataTable();
                    dt.Load(rdr);

                    return dt;
                }
            }
        }
    }
}
