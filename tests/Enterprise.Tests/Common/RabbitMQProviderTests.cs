/*
 * Checks the RabbitMQ provider's retry path against a live broker. One provider sends a message
 * and closes. A second provider subscribes and requeues the first delivery, and the same body must
 * then arrive a second time. The handler runs on the consumer's thread, so it hands each delivery
 * to the test thread through a BlockingCollection.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Trace.Common.Queues;
using Trace.Common.Queues.Providers;
using Xunit;

namespace Enterprise.Tests.Common
{
    /// <summary>
    /// Runs against the local rabbitmq-server that .ci/run starts, at the provider's own default
    /// host and port (localhost:5672) with the broker's local guest account.
    /// </summary>
    public class RabbitMQProviderTests
    {
        [Fact]
        public void FailedMessageComesBackThroughTheRetryQueue()
        {
            var queueName = QueueNames.Import + "-tests";
            // TickCount makes the body unique to this run, so the handler acknowledges and ignores
            // leftover messages on the shared queue.
            var body = "{\"TrackingNumber\":" + Environment.TickCount + "}";
            var deliveries = new BlockingCollection<RabbitMQConsumerMessage>();
            var count = 0;

            // The small retryDelay keeps the requeued message's return well inside the 10-second
            // waits below.
            var sender = new RabbitMQProvider(queueName, "guest", "guest", retryDelay: 200);
            sender.SendMessage(body);
            sender.Close();

            var receiver = new RabbitMQProvider(queueName, "guest", "guest", retryDelay: 200);
            receiver.MessageReceived += (s, m) =>
            {
                if (m.Message != body)
                {
                    receiver.AcknowledgeMessage(m.DeliveryTag);
                    return;
                }

                deliveries.Add(m);
                // Interlocked.Increment counts deliveries of this body safely across callback
                // threads. The first delivery is requeued, and the second is acknowledged so it
                // leaves the queue.
                if (Interlocked.Increment(ref count) == 1)
                {
                    receiver.RequeueMessage(m.DeliveryTag, m.Message);
                }
                else
                {
                    receiver.AcknowledgeMessage(m.DeliveryTag);
                }
            };
            receiver.StartReceiving();

            Assert.True(deliveries.TryTake(out var first, TimeSpan.FromSeconds(10)));
            Assert.True(deliveries.TryTake(out var retried, TimeSpan.FromSeconds(10)));
            receiver.Close();

            Assert.Equal(body, first.Message);
            Assert.Equal(body, retried.Message);
            // Once closed, the provider refuses to send and throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => receiver.SendMessage(body));
        }
    }
}
