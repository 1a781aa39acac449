namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// A custom field's association row, as Custom.FieldMaster_Associations returns it.
    /// </summary>
    public class CustomFieldAssociationItem
    {
        public int FieldID { get; set; }
    }
}
