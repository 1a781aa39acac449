/*
 * Report kinds and schedule kinds, both numbered implicitly from 0 in declaration order.
 */
namespace Trace.Common.Reporting
{
    public enum ReportTypes
    {
        Query,
        Search,
        AudioSearch
    }
    
    public enum ReportScheduleTypes
    {
        RunOnce,
        Daily,
        DailyWeekdayOnly,
        DayOfWeek,
        DayOfMonth
    }
}
