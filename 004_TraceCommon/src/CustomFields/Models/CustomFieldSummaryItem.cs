using System;

namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// One custom field's saved value for a patient, as Custom_GetFieldValues returns it; only the
    /// column that matches the field's type is filled.
    /// </summary>
    public class CustomFieldSummaryItem
    {
        public int FieldID { get; set; }
        public string StringValue { get; set; }
        public double? NumberValue { get; set; }
        public DateTime? DateValue { get; set; }
        public bool? BoolValue { get; set; }
    }
}
