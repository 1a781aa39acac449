namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// One option of a dropdown or large-list custom field, as the select-value procedures return
    /// it and as the client API sends it.
    /// </summary>
    public class CustomFieldDropDownItem
    {
        public int ValueID { get; set; }
        public string Value { get; set; }
        public int FieldID { get; set; }
    }
}
