/*
 * Carries one queued message: its body, its queue ID, a time-to-live, and its queued and dequeued
 * times.
 */
using System;

namespace Trace.Common.Queues
{
    public class Message
    {
        public int MessageId { get; set; }
        public int MessageQueueId { get; set; }
        public string Body { get; set; }
        public int TimeToLive { get; set; }
        public DateTime DateQueued { get; set; }
        public DateTime DateDequeued { get; set; }
    }
}
