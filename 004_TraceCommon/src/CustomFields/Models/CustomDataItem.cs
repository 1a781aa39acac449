using System;
using System.Collections.Generic;

namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// A custom field definition as it is inserted or updated: its options, its hospital,
    /// department and team links, the access level and default value per team, and the default
    /// value in the slot that matches FieldType.
    /// </summary>
    public class CustomDataItem
    {
        public int FieldID { get; set; }
        public FieldTypeEnum FieldType { get; set; }
        public string Description { get; set; }
        public string RecordType { get; set; }
        public bool IsRequired { get; set; }
        public int SortOrder { get; set; }
        public bool HasDefaultValue { get; set; }
        public List<string> DropdownOptions { get; set; }
        public string DocumentIndexingName { get; set; }
        public string UserID { get; set; }
        public Dictionary<string, string> TeamAccess { get; set; }
        public List<string> TeamIDList { get; set; }
        public List<string> DepartmentIDList { get; set; }
        public List<string> HospitalIDList { get; set; }
        public Dictionary<string, string> TeamDefaultValues { get; set; }
        public bool DefaultBoolValue { get; set; }
        public DateTime DefaultDateValue { get; set; }
        public double DefaultNumericValue { get; set; }
        public string DefaultTextValue { get; set; }
    }
}
