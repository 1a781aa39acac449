/*
 * Date helpers in three groups. First, fixed-format string conversions: compact, dashed and an
 * XML-style stamp. Second, calendar range limits for day, week, month, quarter and year. Third,
 * business-day arithmetic that skips Saturdays and Sundays. Range starts are midnight and range
 * ends are 23:59:59.999 of the last day, so callers can compare inclusively. The "current" and
 * "last" variants read DateTime.Now on each call, so they follow the local clock.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LandaRen.Core.Utilities
{
    public static class DateUtilities
    {
        #region Formats

        /// <summary>
        /// Layouts shared by the conversion methods: a four-digit year followed by a two-digit
        /// month and day, either run together, with dashes, or followed by a space and 24-hour
        /// HHmmss.
        /// </summary>
        private const string AES_FORMAT = "yyyyMMdd";
        private const string AES_FORMAT_DASHES = "yyyy-MM-dd";
        private const string AES_DATETIME_FORMAT = "yyyyMMdd HHmmss";

        #endregion

        #region Conversion Methods

        /// <summary>
        /// Return a datetime value rouded to the nearest minute for insert into sql table on smalldatetime columns
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime ConvertToSqlSmalldatetime(DateTime date)
        {
            // Adding 30 seconds and then formatting to whole minutes drops seconds and
            // milliseconds, which rounds half up. For example, 10:14:29.9 becomes 10:14 and
            // 10:14:30 becomes 10:15. The invariant culture on both sides keeps the MM/dd/yyyy
            // text parseable under any thread culture.
            date = DateTime.Parse(date.AddSeconds(30).ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return date;
        }

        /// <summary>
        /// Extension to datetime to allow comparison of the date in an tidy less error prone way.
        /// </summary>
        public static bool IsSameDayAs(this DateTime date, DateTime compareAgainst)
        {
            // Compares only the calendar date by cutting both values back to midnight, so 00:00
            // and 23:59 of the same day match.
            return GetStartOfDay(date) == GetStartOfDay(compareAgainst);
        }

        public static DateTime? ToDate(this string dateText, DateTime? defaultedDate = null)
        {
            DateTime output;
            // TryParse uses the current culture. Null or unparseable text returns defaultedDate,
            // which is null when the caller does not pass one.
            if (DateTime.TryParse(dateText, out output))
            {
                return output;
            }

            return defaultedDate;
        }

        /// <summary>
        /// Extension to datetime to allow comparison of the date in an tidy less error prone way.
        /// </summary>
        public static bool IsNotSameDayAs(this DateTime date, DateTime compareAgainst)
        {
            return GetStartOfDay(date) != GetStartOfDay(compareAgainst);
        }

        /// <summary>
        /// Converts a given DateTime into a string value that is the representation
        /// of a DateTime used by Xml.  Does not validate that the given DateTime
        /// can be converted into a valid Xml DateTime
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string DateTimeToXmlString(DateTime time)
        {
            // Builds yyyy-MM-ddTHH:mm:ss by hand and appends Z without any time-zone conversion,
            // so the caller decides whether time is already UTC.
            StringBuilder s = new StringBuilder();
            s.Append(time.Year.ToString("0000"));
            s.Append("-");
            s.Append(time.Month.ToString("00"));
            s.Append("-");
            s.Append(time.Day.ToString("00"));
            s.Append("T");
            s.Append(time.Hour.ToString("00"));
            s.Append(":");
            s.Append(time.Minute.ToString("00"));
            s.Append(":");
            s.Append(time.Second.ToString("00"));
            // The fraction comes from milliseconds only. For example, 250 ms gives 0.25, and the
            // digits after the leading "0." are appended as .25. Zero milliseconds adds no
            // fraction.
            double f = time.Millisecond / 1000.0;
            if ((f > 0) && (f < 1))
            {
                string fs = f.ToString("0.0###############");
                s.Append(".");
                s.Append(fs.Substring(2, fs.Length - 2));
            }
            s.Append("Z");

            return s.ToString();
        }

        public static DateTime GetDateFromAesString(string date)
        {
            // Concatenation turns null into empty, so both null and empty return new DateTime(),
            // which is DateTime.MinValue.
            if (string.Compare(date + string.Empty, string.Empty) == 0)
                return new DateTime();

            try
            {
                // ParseExact needs exactly the compact eight-digit layout. Any other text throws
                // FormatException, which is caught below, so bad input also yields
                // DateTime.MinValue.
                return DateTime.ParseExact(date, AES_FORMAT, new CultureInfo("en-US", true));
            }
            catch (FormatException)
            {
                return new DateTime();

            }
            catch (ArgumentException)
            {
                return new DateTime();
            }
        }

        public static DateTime GetDateFromAesString(string date, string time)
        {
            if (string.CompareOrdinal(date + string.Empty, string.Empty) == 0)
                return new DateTime();

            try
            {
                // Reads by position: four year, two month and two day characters, then two each of
                // hour, minute and second. Change.ToInt turns unparseable pieces into 0, so a
                // month of 0 makes the DateTime constructor throw ArgumentOutOfRangeException.
                int year = Change.ToInt(date.Substring(0, 4));
                int month = Change.ToInt(date.Substring(4, 2));
                int day = Change.ToInt(date.Substring(6, 2));

                int hour = Change.ToInt(time.Substring(0, 2));
                int minutes = Change.ToInt(time.Substring(2, 2));
                int seconds = Change.ToInt(time.Substring(4, 2));

                return new DateTime(year, month, day, hour, minutes, seconds);
            }
            catch (FormatException)
            {
                return new DateTime();

            }
            catch (ArgumentException)
            {
                // A date or time string that is too short makes Substring throw
                // ArgumentOutOfRangeException, an ArgumentException, so it ends up here too. time
                // must not be null.
                return new DateTime();
            }
        }

        public static DateTime GetDateFromAesDashesString(string date)
        {
            if (string.Compare(date + string.Empty, string.Empty) == 0)
                return new DateTime();

            try
            {
                // Same as the compact parser, but expects the dashed layout.
                return DateTime.ParseExact(date, AES_FORMAT_DASHES, new CultureInfo("en-US", true));
            }
            catch (FormatException)
            {
                return new DateTime();

            }
            catch (ArgumentException)
            {
                return new DateTime();
            }
        }

        public static string DateToAesString(DateTime date)
        {
            return date.ToString(AES_FORMAT);
        }

        /// <summary>
        /// Same compact layout as DateToAesString. ToVOSDateAndTime adds a space and 24-hour
        /// HHmmss.
        /// </summary>
        public static string ToVOSDate(this DateTime date)
        {
            return date.ToString(AES_FORMAT);
        }
        public static string ToVOSDateAndTime(this DateTime date)
        {
            return date.ToString(AES_DATETIME_FORMAT);
        }

        public static string DateToAesDashesString(DateTime date)
        {
            return date.ToString(AES_FORMAT_DASHES);
        }
        #endregion

        #region Quarters

        public static DateTime GetStartOfQuarter(int year, QuartersEnum quarter)
        {
            // Any value other than First, Second or Third falls through to the fourth quarter,
            // which starts on 1 October.
            if (quarter == QuartersEnum.First)
                return new DateTime(year, 1, 1, 0, 0, 0, 0);
            if (quarter == QuartersEnum.Second)
                return new DateTime(year, 4, 1, 0, 0, 0, 0);
            if (quarter == QuartersEnum.Third)
                return new DateTime(year, 7, 1, 0, 0, 0, 0);
            return new DateTime(year, 10, 1, 0, 0, 0, 0);
        }

        public static DateTime GetEndOfQuarter(int year, QuartersEnum quarter)
        {
            // A quarter ends on the last day of its closing month at 23:59:59.999, with
            // DaysInMonth supplying 31 or 30 days.
            if (quarter == QuartersEnum.First)
                return new DateTime(year, 3, DateTime.DaysInMonth(year, 3), 23, 59, 59, 999);
            if (quarter == QuartersEnum.Second)
                return new DateTime(year, 6, DateTime.DaysInMonth(year, 6), 23, 59, 59, 999);
            if (quarter == QuartersEnum.Third)
                return new DateTime(year, 9, DateTime.DaysInMonth(year, 9), 23, 59, 59, 999);
            return new DateTime(year, 12, DateTime.DaysInMonth(year, 12), 23, 59, 59, 999);
        }

        public static QuartersEnum GetQuarter(int month)
        {
            // Values of 3 or less, including 0 and negative numbers, give First. Anything above 9
            // gives Fourth.
            if (month <= 3)
                return QuartersEnum.First;
            if (month >= 4 && month <= 6)
                return QuartersEnum.Second;
            if (month >= 7 && month <= 9)
                return QuartersEnum.Third;
            return QuartersEnum.Fourth;
        }

        public static DateTime GetEndOfLastQuarter()
        {
            // In months 1 to 3, the previous quarter is the fourth quarter of last year.
            // Otherwise, stepping the month back three lands in the previous quarter: for example,
            // month 5 minus 3 is 2, which is the first quarter.
            if (DateTime.Now.Month <= 3)
                return GetEndOfQuarter(DateTime.Now.Year - 1, GetQuarter(12));
            else
                return GetEndOfQuarter(DateTime.Now.Year, GetQuarter(DateTime.Now.Month - 3));
        }

        public static DateTime GetStartOfLastQuarter()
        {
            if (DateTime.Now.Month <= 3)
                return GetStartOfQuarter(DateTime.Now.Year - 1, GetQuarter(12));
            else
                return GetStartOfQuarter(DateTime.Now.Year, GetQuarter(DateTime.Now.Month - 3));
        }

        public static DateTime GetStartOfCurrentQuarter()
        {
            return GetStartOfQuarter(DateTime.Now.Year, GetQuarter(DateTime.Now.Month));
        }

        public static DateTime GetEndOfCurrentQuarter()
        {
            return GetEndOfQuarter(DateTime.Now.Year, GetQuarter(DateTime.Now.Month));
        }

        #endregion

        #region Weeks

        public static DateTime GetStartOfLastWeek()
        {
            // DayOfWeek numbers Sunday as 0, so weeks here run Sunday to Saturday. Subtracting the
            // day number plus 7 reaches the previous week's Sunday; for example, on Wednesday (3)
            // it goes back 10 days.
            DayOfWeek dayOfWeek = DateTime.Now.DayOfWeek;

            int Days = ((int)dayOfWeek) + 7;

            DateTime tmpDate = DateTime.Now.Subtract(TimeSpan.FromDays(Days));

            return new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 0, 0, 0, 0);
        }

        public static DateTime GetEndOfLastWeek()
        {
            // Six days after that Sunday is Saturday, taken to its last millisecond.
            DateTime tmpDate = GetStartOfLastWeek().AddDays(6);

            return new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 23, 59, 59, 999);
        }

        public static DateTime GetStartOfCurrentWeek()
        {
            DayOfWeek dayOfWeek = DateTime.Now.DayOfWeek;

            // On Sunday this subtracts nothing, so the current week starts today.
            int Days = ((int)dayOfWeek);

            DateTime tmpDate = DateTime.Now.Subtract(TimeSpan.FromDays(Days));

            return new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 0, 0, 0, 0);
        }

        public static DateTime GetEndOfCurrentWeek()
        {
            DateTime tmpDate = GetStartOfCurrentWeek().AddDays(6);

            return new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 23, 59, 59, 999);
        }

        #endregion

        #region Months

        public static DateTime GetStartOfMonth(int month, int year)
        {
            return new DateTime(year, month, 1, 0, 0, 0, 0);
        }

        public static DateTime GetEndOfMonth(int month, int year)
        {
            // month must be 1 to 12 and year 1 to 9999, or DaysInMonth and the constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59, 999);
        }

        public static DateTime GetStartOfLastMonth()
        {
            // January wraps to December of the previous year.
            if (DateTime.Now.Month == 1)
                return GetStartOfMonth(12, DateTime.Now.Year - 1);

            return GetStartOfMonth(DateTime.Now.Month - 1, DateTime.Now.Year);
        }

        public static DateTime GetEndOfLastMonth()
        {
            if (DateTime.Now.Month == 1)
                return GetEndOfMonth(12, DateTime.Now.Year - 1);

            return GetEndOfMonth(DateTime.Now.Month - 1, DateTime.Now.Year);
        }

        public static DateTime GetStartOfCurrentMonth()
        {
            return GetStartOfMonth(DateTime.Now.Month, DateTime.Now.Year);
        }

        public static DateTime GetEndOfCurrentMonth()
        {
            return GetEndOfMonth(DateTime.Now.Month, DateTime.Now.Year);
        }

        #endregion

        #region Years

        public static DateTime GetStartOfYear(int year)
        {
            return new DateTime(year, 1, 1, 0, 0, 0, 0);
        }

        public static DateTime GetEndOfYear(int year)
        {
            return new DateTime(year, 12, DateTime.DaysInMonth(year, 12), 23, 59, 59, 999);
        }

        public static DateTime GetStartOfLastYear()
        {
            return GetStartOfYear(DateTime.Now.Year - 1);
        }

        public static DateTime GetEndOfLastYear()
        {
            return GetEndOfYear(DateTime.Now.Year - 1);
        }

        public static DateTime GetStartOfCurrentYear()
        {
            return GetStartOfYear(DateTime.Now.Year);
        }

        public static DateTime GetEndOfCurrentYear()
        {
            return GetEndOfYear(DateTime.Now.Year);
        }

        #endregion

        #region Days

        public static DateTime GetStartOfDay(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0);
        }

        public static DateTime GetEndOfDay(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999);
        }

        /// <summary>
        /// Gets the next business day, defaultin to start at the first available minute of the day, useful for date ranges
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetNextBusinessDay(DateTime date)
        {
            return GetNextBusinessDay(date, true);
        }

        /// <summary>
        /// Gets the next business day, and allows you to specify if you want or don't want to start at midnight
        /// </summary>
        /// <param name="date"></param>
        /// <param name="useMidnight"></param>
        /// <returns></returns>
        public static DateTime GetNextBusinessDay(DateTime date, bool useMidnight)
        {
            // Moves one day ahead, truncated to midnight when useMidnight is set. From Friday it
            // adds two more days to reach Monday, and from Saturday one more. For example, Friday
            // 15:00 with useMidnight gives Monday 00:00.
            var nextDay = date.AddDays(1);

            if (useMidnight)
                nextDay = GetStartOfDay(nextDay);
            if (date.DayOfWeek == DayOfWeek.Friday)
                nextDay = nextDay.AddDays(2);
            else if (date.DayOfWeek == DayOfWeek.Saturday)
                nextDay = nextDay.AddDays(1);

            return nextDay;
        }

        /// <summary>
        /// GetBusinessDayFromStartDate
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="numBusinessDays"></param>
        /// <returns></returns>
        public static DateTime GetBusinessDayFromStartDate(DateTime startDate, int numBusinessDays)
        {
            // A start on a weekend is first moved back to the Friday before it (minus 1 from
            // Saturday, minus 2 from Sunday), so counting proceeds from a weekday.
            int days = 0;
            int leftOverDays = 0;

            if (startDate.DayOfWeek == DayOfWeek.Saturday)
                days = -1;
            else if (startDate.DayOfWeek == DayOfWeek.Sunday)
                days = -2;

            // Every five business days is one calendar week; the remainder is stepped one day at a
            // time. For example, 7 business days from Monday is 7 days to the next Monday, then
            // two steps to Wednesday.
            days += (numBusinessDays / 5) * 7;
            leftOverDays = numBusinessDays % 5;

            // From Friday a single step jumps three days to Monday. For example, Thursday plus 2
            // steps goes Thursday to Friday, then Friday to Monday.
            for (int i = 0; i < leftOverDays; i++)
            {
                //We got to the end of the week, skip the weekend
                if (startDate.AddDays(days).DayOfWeek == DayOfWeek.Friday)
                    days += 3;
                else if (startDate.AddDays(days).DayOfWeek == DayOfWeek.Saturday)
                    days += 2;
                else
                    days++;
            }

            // Zero business days returns the start date, or the Friday before it when the start is
            // on a weekend.
            return startDate.AddDays(days);
        }

        #endregion
    }
}
