/*
 * Event property keys, numbered 1 to 6, with no member for 0.
 */
namespace Trace.Common.EventActions
{
    public enum EventProperty
    {
        TrackingNumber = 1,
        PatientNumber = 2,
        PreviousValue = 3,
        CurrentValue = 4,
        CustomFieldId = 5,
        CustomFieldValue = 6
    }
}
