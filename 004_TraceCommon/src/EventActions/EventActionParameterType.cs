/*
 * Parameter kinds for event actions, numbered from 1, so 0 matches none.
 */
namespace Trace.Common.EventActions
{
    public enum EventActionParameterType
    {
        CustomField = 1,
        CustomFieldValue = 2,
        TrackingNumber = 3,
        Integer = 4,
        TimeUnit = 5
    }
}
