namespace Trace.Common.CustomFields.Models
{
    /// <summary>
    /// An urgent rule: a custom field value that makes a team's transaction urgent within the
    /// allowed hours (the columns UrgentMapping_InsertValueForTeamID writes).
    /// </summary>
    public class UrgentMappingItem
    {
        public string TeamID { get; set; }
        public int FieldID { get; set; }
        public string FieldValue { get; set; }
        public int? AllowedHours { get; set; }
    }

    /// <summary>
    /// An urgent rule of one team.
    /// </summary>
    public class UrgentMappingTeamItem
    {
        public string TeamID { get; set; }
        public int FieldID { get; set; }
        public string FieldValue { get; set; }
        public int? AllowedHours { get; set; }
    }
}
