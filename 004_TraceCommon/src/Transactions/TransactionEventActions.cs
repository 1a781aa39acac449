/*
 * Action kinds run on transaction events, plus one enum for each action that says how its target
 * property is expressed. Every enum here starts at 0 in declaration order.
 */
namespace Trace.Common.Transactions
{
    public enum TransactionEventActions
    {
        Fax = 0,
        Notification = 1,
        Assignment = 2,
        Index = 3,
        SecurityTransfer = 4,
        MoveToQueue = 5,
        MarkAsCompleted = 6,
        FaxAutoForward = 7,
        ExecPatientActionIndexOnSuccess = 8
    }

    /// <summary>
    /// Both this enum and the auto-forward enum use 1 for FaxNumber.
    /// </summary>
    public enum TransactionEventPropertyFaxTypes
    {
        DestinationCode = 0,
        FaxNumber = 1
    }
    
    public enum TransactionEventPropertyIndexTypes
    {
        isIndexPatient = 0,
        accessionCustomFieldID = 1
    }

    public enum TransactionEventPropertyNotificationTypes
    {
        User = 0,
        SecGroup = 1
    }

    /// <summary>
    /// ById aliases Team at 1, so a stored 1 may print as either name with ToString.
    /// </summary>
    public enum TransactionEventPropertySecurityTransferTypes
    {
        User = 0,
        Team = 1,
        SecGroup = 2,
        /// <summary>
        /// The owner is given by its team ID.
        /// </summary>
        ById = Team
    }

    public enum TransactionEventPropertyAssignmentTypes
    {
        User = 0,
        Team = 1
    }

    public enum TransactionEventPropertyMarkAsCompletedTypes
    {
        User = 0,
        Team = 1
    }
    
    public enum TransactionEventPropertyAutoForwardFaxTypes
    {
        DNIS = 0,
        FaxNumber = 1
    }
}
