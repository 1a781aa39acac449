/*
 * Where a fax attachment goes. Append is 0 and so is the default.
 */
namespace Trace.Common.Transactions.Faxes
{
    public enum FaxAttachmentPositions 
    {
        Append = 0, 
        Prepend = 1
    }
}
