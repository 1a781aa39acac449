namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// A custom field definition as Custom.GetFields and the confirmation procedures return it.
    /// </summary>
    public class CustomFieldsAssignedtem
    {
        public int FieldID { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public string DefaultValue { get; set; }
        public bool Required { get; set; }
        public string RecordType { get; set; }
        public string DocumentIndexingName { get; set; }
    }
}
