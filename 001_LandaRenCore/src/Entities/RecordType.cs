namespace LandaRen.Core.Entities
{
    /// <summary>
    /// The two kinds of record the dashboard counts.
    /// </summary>
    public enum RecordType
    {
        Fax,
        Voice
    }
}
