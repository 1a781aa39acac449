/*
 * Who created a note. User is 0, the default.
 */
namespace Trace.Common.Transactions.Faxes.Notes
{
    public enum NoteSources
    {
        User = 0,
        Admin = 1
    }
}
