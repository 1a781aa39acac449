/*
 * Holds one secure message queue row as read by SecureSendDataAccess. It carries the recipient,
 * sender details, message text, status and file ID.
 */
namespace Trace.Common.Queues
{
    public class SecureSendQueueItem
    {
        public int SecureMessageQueueID { get; set; }
        public int TrackNo { get; set; }
        public string RecipientEmail { get; set; }
        public string Message { get; set; }
        public string Status { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string SenderUserId { get; set; }
        public int FileId { get; set; }
    }
}
