/*
 * Queue mode states and the handler signature for received consumer messages.
 */
namespace Trace.Common.Queues.Providers
{
    public enum QueueMode
    {
        Neutral,
        Sending,
        Receiving,
        Closed
    }
    
    public delegate void ReceivedMessage(object sender, RabbitMQConsumerMessage queueMessage);
}
