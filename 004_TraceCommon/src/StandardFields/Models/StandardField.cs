/*
 * Plain data shapes that Dapper fills from the standard field procedures. StandardFieldItem serves
 * per-scope retrieval and Insert input, and StandardFieldMetaDataItem holds admin rows that carry
 * their hospital, department or team scope.
 */
namespace Trace.Common.StandardFields.Models
{
    public class StandardFieldItem
    {
        public StandardFieldType FieldID { get; set; }
        public int StandardFieldID { get; set; }
        public bool IsRequired { get; set; }
        public string FieldLabel { get; set; }
        public string Description { get; set; }
    }

    public class StandardFieldMetaDataItem
    {
        public int StandardFieldMetaDataID { get; set; }
        public int StandardFieldID { get; set; }
        public string HospitalID { get; set; }
        public string DepartmentID { get; set; }
        public string Team { get; set; }
        public bool IsRequired { get; set; }
        public string Description { get; set; }
    }
}
