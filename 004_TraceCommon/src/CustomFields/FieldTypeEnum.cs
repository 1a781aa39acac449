namespace Trace.Common.CustomFields
{
    /// <summary>
    /// The Connector value corresponds to ConnectorTypes.
    /// </summary>
    public enum FieldTypeEnum
    {
        Text = 0,
        Date = 1,
        Boolean = 2,
        Dropdown = 3,
        Number = 4,
        DateTime = 5,
        LargeList = 6,
        Connector = 7,

        // Other names of the types above, as the export's callers write them.
        NUMBER = Number,

        // The Tracker search (Trace.Clients) uses SSN. It has its own number because the
        // Tracker format switch lists it beside Dropdown.
        SSN = 8
    }
}
