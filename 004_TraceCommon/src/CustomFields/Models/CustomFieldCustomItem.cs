namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// One option chosen for a team's customised dropdown list, in the order posted.
    /// </summary>
    public class CustomFieldCustomItem
    {
        public int SelectValueItemId { get; set; }
    }
}
