/*
 * Transaction archive states, with NotArchived as the default 0.
 */
namespace Trace.Common.Transactions.Archiving
{
    public enum ArchiveStatuses
    {
        NotArchived = 0,
        Archived = 1,
        Hold = 2,
        NoFiles = 3,
        Error = 4
    }
}
