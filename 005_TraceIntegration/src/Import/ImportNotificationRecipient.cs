/*
 * Data holder naming one recipient of an import notification by type and ID.
 */
namespace Trace.Integration.Import
{
    public class ImportNotificationRecipient
    {
        public ImportNotificationRecipientTypes NotificationRecipientType { get; set; }

        public string NotificationRecipientID { get; set; }
    }
}
