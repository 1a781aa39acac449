/*
 * Wraps a named message queue and sends its operations to MessagingDataAccess. Instance methods
 * use the queue's own ID and ConnectionString. Get the queue through GetMessageQueue, which fills
 * ConnectionString, before sending or receiving. Static methods act on a message ID and take the
 * connection string directly.
 */
using System;
using Trace.Common.Queues.DataAccess;

namespace Trace.Common.Queues
{
    public class MessageQueue
    {
        public string ConnectionString { get; set; }
        public int MessageQueueId { get; set; }
        public string MessageQueueName  { get; set; }
        public int TimeToLive { get; set; }
        public int TimeToHide { get; set; }
        public DateTime DateCreated { get; set; }
        public bool IsActive { get; set; }

        public void SendMessage(string message, int timeToHide = 0, int timeToLive = 0)
        {
            // An argument below 1 falls back to the queue's default. With TimeToHide 30, passing 0
            // or -5 hides for 30, while passing 10 hides for 10.
            var hideTime = timeToHide < 1 ? TimeToHide : timeToHide;
            var liveTime = timeToLive < 1 ? TimeToLive : timeToLive;
            MessagingDataAccess.InsertMessageQueueItem(message, hideTime, liveTime, MessageQueueId, ConnectionString);
        }

        public Message ReceiveMessage()
        {
            return MessagingDataAccess.ReceiveMessage(MessageQueueId, ConnectionString);
        }

        public static void DeleteMessage(int messageId, string connectionString)
        {
            MessagingDataAccess.ArchiveMessage(messageId, connectionString);
        }

        public static void KillMessage(int messageId, string reason, string connectionString)
        {
            // Keeps at most the first 200 characters, so a 250-character reason is cut after
            // character 200.
            var safeReason = reason.Length > 200 ? reason.Substring(0, 200) : reason; 
            MessagingDataAccess.MoveMessageToDeadLetterQueue(messageId, safeReason, connectionString);
        }

        public static MessageQueue GetMessageQueue(string queueName, string connectionString)
        {
            var messageQueue = MessagingDataAccess.GetMessageQueueByName(queueName, connectionString);
            // Null when no queue has that name. Only a queue that was found gets the connection
            // string.
            if(messageQueue != null)
            {
                messageQueue.ConnectionString = connectionString;
            }
            return messageQueue;
        }

        public static void UpdateMessageBody(int messageId, string messageBody, string connectionString)
        {
            MessagingDataAccess.UpdateMessageBody(messageId, messageBody, connectionString);
        }
    }
}
