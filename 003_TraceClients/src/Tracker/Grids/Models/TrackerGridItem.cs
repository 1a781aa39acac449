/*
 * One grid column as saved or loaded: its field type, name, display label and display order.
 */
using Trace.Common.CustomFields;

namespace Trace.Clients.Tracker.Grids.Models
{
    public class TrackerGridItem
    {
        public FieldTypeEnum ColumnType { get; set; }

        public string ColumnName { get; set; }

        public string DisplayColumnAs { get; set; }

        public short DisplayOrder { get; set; }
    }
}
