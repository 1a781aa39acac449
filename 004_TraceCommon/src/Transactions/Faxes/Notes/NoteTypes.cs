/*
 * Note kinds, starting at 1, so 0 matches none.
 */
namespace Trace.Common.Transactions.Faxes.Notes
{
    public enum NoteTypes {
        FaxCoversheetNote = 1
    }
}
