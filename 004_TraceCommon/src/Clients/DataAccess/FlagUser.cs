namespace QuickIndexing
{
    /// <summary>
    /// A user with the team, department and hospital that the quick indexing flags are resolved
    /// against (ClientDataAccess.GetFlagUser fills it by column alias).
    /// </summary>
    public class FlagUser
    {
        public string RhaId { get; set; }
        public string TeamId { get; set; }
        public string DepartmentId { get; set; }
        public string HospitalId { get; set; }
    }
}
