/*
 * Event trigger, source and name identifiers. The strings are const, so each one is compiled into
 * every calling assembly, and changing a value means rebuilding those callers.
 */
namespace Trace.Common.EventActions
{
    public enum EventTrigger
    {
        /// <summary>
        /// Numbered from 1, so a default 0 matches no trigger.
        /// </summary>
        CustomFieldValueChanged = 1
    }
    
    public static class EventSources
    {
        public const string SOURCE_ALL = "!ALL";
    }

    public static class EventNames
    {
        public const string EVENT_INDIVIDUAL_ASSIGNMENT =  "IndividualAssignment";
        public const string EVENT_IN_FAX_SUCCESS = "InFaxSuccess";
        public const string EVENT_IN_FAX_SUCCESS_ATTACHMENT = "InFaxSuccessAttachment";
        public const string EVENT_OUT_FAX_SUCCESS = "OutFaxSuccess";
        public const string EVENT_OUT_FAX_FAIL = "OutFaxFail";
        public const string EVENT_GENERIC = "Generic";
        public const string EVENT_URGENT = "Urgent";
    }
}
