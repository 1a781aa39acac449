/*
 * Drains the systemevents message queue and runs the matching event action rules for each message.
 * Rules are loaded once per call, and then messages are received one at a time. Each body is
 * deserialized into an EventMessage, and every rule whose trigger matches is asked whether to
 * fire; a rule that fires runs its action with the event's outputs. A message is deleted after
 * handling even when processing threw, and cancellation is checked only between messages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Trace.Common.Queues;
using Trace.Common.Queues.Messages;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Events
{
    public class SystemEventsQueueProcessor
    {
        private readonly string _connectionString;

        public SystemEventsQueueProcessor(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void ProcessMessageQueue(CancellationToken cancellationToken)
        {
            var da = new DataAccess(_connectionString);
            // The rules are read once per call, so changes to them take effect on the next call.
            var eventActionRules = da.GetEventActionRules();

            var messageQueue = MessageQueue.GetMessageQueue("systemevents", _connectionString);

            if (messageQueue != null)
            {
                Log.LogDetail(
                    ApplicationEnum.Trace,
                    "SystemEventsQueueProcessor.ProcessMessageQueue",
                    $"Processing Message Queue. {{\"Name\": {messageQueue.MessageQueueName}, \"MessageQueueID\": {messageQueue.MessageQueueId}}}",
                    null,
                    TraceEventType.Information);

                var message = messageQueue.ReceiveMessage();

                while (message != null)
                {
                    Log.LogDetail(
                        ApplicationEnum.Trace,
                        "SystemEventsQueueProcessor.ProcessMessageQueue",
                        $"Processing Message Queue. {{\"MessageId\": {message.MessageId}, \"Message\": {message.Body}}}",
                        null,
                        TraceEventType.Information);

                    // Failures in reading the body, rule matching or actions are logged and
                    // swallowed, so one bad message, rule or action does not halt the queue. When
                    // that happens, the remaining rules are skipped for this message.
                    try
                    {
                        var queueMessage = JsonConvert.DeserializeObject<EventMessage>(message.Body);
                        // Several rules may fire for one message, and they run in the order the
                        // rules were loaded.
                        foreach (var eap in eventActionRules.Where(eap => eap.Event.Trigger == queueMessage.Trigger))
                        {
                            if (eap.Event.ShouldExecuteAction(queueMessage.Properties, out var outputs))
                            {
                                eap.Action.Execute(outputs);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(
                            ApplicationEnum.Trace,
                            "SystemEventsQueueProcessor.ProcessMessageQueue",
                            $"Unexpected error processing event action rules for message ID {message.MessageId}. See details.",
                            ex,
                            TraceEventType.Error);
                    }

                    // Deletion comes after the catch, so a message whose processing failed is
                    // removed and not retried.
                    MessageQueue.DeleteMessage(message.MessageId, _connectionString);

                    // Cancellation is checked only after the current message has been processed
                    // and deleted, so a message is never left half done.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    message = messageQueue.ReceiveMessage();
                }
            }
            else
            {
                // A missing queue is logged as an error, and no messages are processed.
                Log.LogDetail(
                    ApplicationEnum.Trace,
                    "SystemEventsQueueProcessor.ProcessMessageQueue",
                    $"Message Queue Not Found->systemevents",
                    null,
                    TraceEventType.Error);
            }
        }
    }
}
