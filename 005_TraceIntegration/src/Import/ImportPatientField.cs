/*
 * One custom field value to write for an indexed patient, keyed by field ID.
 */
namespace Trace.Integration.Import
{
    public class ImportPatientField
    {
        public int FieldID { get; set; }

        public string FieldName { get; set; }

        public string FieldValue { get; set; }
    }
}
