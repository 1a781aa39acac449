namespace Trace.Clients.Tracker.Admin.Models
{
    /// <summary>
    /// Kinds of fax blacklist entry; the value is the BlacklistTypeID stored with each entry.
    /// </summary>
    public enum BlacklistType
    {
        NumberFax = 1,
        TrustedDomain = 2
    }

    /// <summary>
    /// An indexing field a team can show or hide; the value is the stored field ID.
    /// </summary>
    public enum IndexDisplayField
    {
    }
}
