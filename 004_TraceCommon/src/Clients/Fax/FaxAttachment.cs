/*
 * Pairs a document ID with whether it is appended or prepended.
 */
using Trace.Common.Transactions.Faxes;

namespace Trace.Common.Clients.Fax
{
    public class FaxAttachment
    {
        public int DocumentID { get; set; }
        public FaxAttachmentPositions FaxAttachmentPosition { get; set; }
    }
}
