/*
 * Enums used by the import code. Each first member is zero and is therefore the default.
 */
namespace Trace.Integration.Import
{
    #region enums

    public enum ImportDestinationTypes
    {
        Fax,
        Email
    }

    public enum ImportImageFileTypes
    {
        NotSupported,
        PDF,
        TIFF,
        CCA,
        AV
    }

    public enum ImportNotificationRecipientTypes
    {
        User,
        SecurityGroup,
        /// <summary>
        /// Alias with the same value as SecurityGroup, so the two cannot be told apart at run time.
        /// </summary>
        TraceTeam = SecurityGroup
    }

    public enum InfoFileSourceEnum
    {
        Failover,
        Working,
        Share
    }

    #endregion
}
