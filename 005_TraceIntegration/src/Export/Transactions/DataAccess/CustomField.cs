/*
 * Holds one custom field as three settable strings: FieldId, FieldName and Value.
 */
using Trace.Common.CustomFields;

namespace Trace.Integration.Export.Transactions.DataAccess
{
    public class CustomField
    {
        public string FieldId { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
    }
}
