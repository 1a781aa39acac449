namespace Trace.Common.Transactions
{
    public enum TransactionEventTypes
    {
        /// <summary>
        /// The values are contiguous from 0, so a new event type should take 14.
        /// </summary>
        Created = 0,
        Deleted = 1,
        MarkedAsRead = 2,
        MarkedAsCompleted = 3,
        Imported = 4,
        FaxCompleted = 5,
        FaxFailed = 6,
        PatientIndexed = 7,
        QueueStatusChanged = 8,
        Notification = 9,
        PrintNetCompleted = 10,
        InboundFaxReceived = 11,
        OnEventPropInitialize = 12,
        TransactionEdit = 13
    }
}
