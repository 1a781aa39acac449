/*
 * Carries one custom field value attached to an auto-index event, linked by the event's id.
 */
#nullable disable

namespace Trace.Common.Clients
{
    public class AutoIndexCustomField
    {
        public int AutoIndexCustomFieldId { get; set; }

        public int AutoIndexEventId { get; set; }

        public int CustomFieldId { get; set; }

        public string CustomFieldValue { get; set; }
    }
}
