/*
 * Names two alarm kinds; Library is 0 and SQL is 1 implicitly.
 */
namespace LandaRen.Core.Alarms
{
	public enum AlarmTypes
	{
		Library,
		SQL
	}
}
