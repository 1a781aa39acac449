/*
 * Holds one custom field's definition together with the value saved for it. Each kind of value has
 * its own nullable slot, and a one-letter type code is converted into FieldTypeEnum.
 */
using System;

namespace Trace.Common.CustomFields
{
    [Serializable]
    public class CustomFieldEntry
    {
        public FieldTypeEnum FieldType { get; set; }
        /// <summary>
        /// Matching is exact and case-sensitive. For example, "A" sets DateTime while "D" sets
        /// Date. Any other code, including null or lowercase, matches no case and leaves FieldType
        /// as it was, which is the enum's default if it was never set.
        /// </summary>
        public void SetFieldType(string type)
        {
            switch (type)
            {
                case "S":
                    FieldType = FieldTypeEnum.Dropdown;
                    break;
                case "B":
                    FieldType = FieldTypeEnum.Boolean;
                    break;
                case "T":
                    FieldType = FieldTypeEnum.Text;
                    break;
                case "A":
                    FieldType = FieldTypeEnum.DateTime;
                    break;
                case "D":
                    FieldType = FieldTypeEnum.Date;
                    break;
                case "N":
                    FieldType = FieldTypeEnum.Number;
                    break;
                case "L":
                    FieldType = FieldTypeEnum.LargeList;
                    break;
                case "C":
                    FieldType = FieldTypeEnum.Connector;
                    break;
            }
        }

        public int FieldID { get; set; }
        public string DocumentIndexingName { get; set; }
        public string Label { get; set; }
        public string DefaultValue { get; set; }
        public bool IsRequired { get; set; }
        public string RecordType { get; set; }
        /// <summary>
        /// Each saved value has its own nullable property, so an unset value reads as null rather
        /// than as false, zero or a minimum date.
        /// </summary>
        public bool? SavedBoolValue { get; set; }
        public string SavedTextValue { get; set; }
        public double? SavedNumberValue { get; set; }
        public string SavedDropDownValue { get; set; }
        public DateTime? SavedDateValue { get; set; }
        public bool IsFieldBlank { get; set; }
    }
}
