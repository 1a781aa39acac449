namespace Trace.Common.Credentials
{
    /// <summary>
    /// The values start at 2, so 0 means no valid type.
    /// </summary>
    public enum CredentialType
    {
        RabbitMQ = 2,
        AzureDocumentIndexingApi = 3,
        IguanaInbound = 4,
        TraceApiOauthCredential = 5,

        // Another name of RabbitMQ, as the import service writes it.
        Rabbit = RabbitMQ
    }
}
