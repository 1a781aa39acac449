/*
 * Provides three pieces for queue-based processing: static SQL Server calls for a table-backed
 * message queue, a RabbitMQ wrapper, and plain message and patient classes. The SQL methods each
 * open a new connection per call, run one statement or stored procedure through Dapper, and
 * dispose the connection before returning. RabbitMQProvider declares a work queue and a retry
 * queue when it is constructed. It then moves through a one-way mode sequence: from Neutral to
 * either Sending or Receiving, and finally to Closed. The message classes are property bags passed
 * between producers and consumers, and ConfirmationPatientOnly turns DataSet patient rows into a
 * flat object.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System.Text;

namespace Trace.Common.Queues.DataAccess
{
    public static class MessagingDataAccess
    {
        /// <summary>
        /// Adds a queue definition row and returns nothing, so a caller needing the new queue's id
        /// must look it up afterwards with GetMessageQueueByName. Any rule on duplicate names is
        /// left to the database, and a constraint violation would surface here as a SqlException.
        /// </summary>
        public static void CreateMessageQueue(string messageQueueName, string connectionString, int timeToLive = 7, int timeToHide = 5)
        {
            const string insert = "INSERT INTO TraceMessageQueues (MessageQueueName, TimeToLive, TimeToHide) VALUES (@MessageQueueName, @TimeToLive, @TimeToHide)";
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Execute(insert, new { MessageQueueName = messageQueueName, TimeToLive = timeToLive, TimeToHide = timeToHide });
            }
        }

        /// <summary>
        /// The parameter order is timeToHide then timeToLive, the reverse of CreateMessageQueue.
        /// Positional callers must pass them in this order or the two values get swapped.
        /// </summary>
        public static void InsertMessageQueueItem(string message, int timeToHide, int timeToLive, int queueId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // Dapper binds the anonymous object's properties to the procedure's parameters by
                // name, so their order inside the object does not matter. Only their names must
                // match the procedure's parameters.
                conn.Execute("TraceMessageQueue_InsertMessageQueueItem", new { Body = message, QueueId = queueId, TimeToLive = timeToLive, TimeToHide = timeToHide }, null, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row, which callers must treat as an empty
        /// queue.
        /// </summary>
        public static Message ReceiveMessage(int messageQueueId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // The buffered flag (true) makes Dapper read every row before the method returns.
                // This is needed because the connection is disposed when the using block exits,
                // and a lazy sequence would then be read from a closed connection.
                return conn.Query<Message>("TraceMessageQueue_ReceiveMessage", new { MessageQueueId = messageQueueId }, null, true, null, CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static void ArchiveMessage(int messageId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // After archiving, the message id is passed on only to the stored procedure, and
                // this method does not check whether any row was affected.
                conn.Execute("TraceMessageQueue_ArchiveMessage", new { MessageId = messageId }, null, null, CommandType.StoredProcedure);
            }
        }

        public static void MoveMessageToDeadLetterQueue(int messageId, string reason, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // The reason text travels with the message id to the stored procedure, which
                // decides where the dead-lettered row is kept.
                conn.Execute("TraceMessageQueue_MoveToDeadLetter", new { MessageId = messageId, Reason = reason }, null, null, CommandType.StoredProcedure);
            }
        }

        public static MessageQueue GetMessageQueueByName(string queueName, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // FirstOrDefault yields null for an unknown name. If several rows come back, only
                // the first in the procedure's order is used.
                return conn.Query<MessageQueue>("TraceMessageQueue_GetMessageQueueByName", new { QueueName = queueName }, null, true, null, CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static MessageQueue GetMessageQueueById(int queueId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // Like the name lookup, this returns null when no queue has the given id.
                return conn.Query<MessageQueue>("TraceMessageQueue_GetMessageQueueById", new { QueueId = queueId }, null, true, null, CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static void UpdateMessageBody(int messageId, string messageBody, string connectionString)
        {
            // Uses inline SQL rather than a stored procedure. The row count is not checked, so an
            // unknown messageId updates nothing and raises no error.
            const string update = "UPDATE TraceMessageQueueItems SET Body = @MessageBody WHERE MessageId = @MessageId";
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Execute(update, new { MessageBody = messageBody, MessageId = messageId });
            }
        }
    }
}

namespace Trace.Common.Queues.Providers
{
    /// <summary>
    /// Wraps one connection and one channel. One instance either publishes to the work queue or
    /// consumes from it, never both, and once closed it cannot be reused, so a new instance is
    /// needed.
    /// </summary>
    public class RabbitMQProvider
    {
        /// <summary>
        /// Set by Close before the consumer is unhooked, so that Consumer_Received drops any
        /// delivery that arrives while the connection is shutting down.
        /// </summary>
        private bool isChannelClosing = false;
        private readonly string _workQueueName;
        private readonly string _retryExchangeName;
        private readonly IModel _channel; //This must be kept in the class to maintain the connection and the queues (if the channel is closed then the queues are removed)

        private readonly int _retryDelay;
        /// <summary>
        /// Read by Consumer_Received on every delivery. It is set by StartReceiving.
        /// </summary>
        private bool ignoreRedeliveries;
        /// <summary>
        /// These persistent properties are created once and shared by every SendMessage call.
        /// RequeueMessage builds its own properties because it must add an expiration.
        /// </summary>
        private readonly IBasicProperties _properties;//This must be kept in the class to maintain the connection and the queues (if the channel is closed then the queues are removed)
        private readonly IConnection _connection;//This must be kept in the class to maintain the connection and the queues (if the channel is closed then the queues are removed)
        private EventingBasicConsumer _consumer; //This must be kept in the class to maintain the connection and the queues (if the channel is closed then the queues are removed)

        public event ReceivedMessage MessageReceived;

        /// <summary>
        /// Constructor
        /// </summary>
        public RabbitMQProvider(string queueName, string userName, string password, string hostName = "localhost", int retryDelay = 300000, int port = 5672)
        {
            OperationalMode = QueueMode.Neutral;

            _workQueueName = queueName;
            // For a queueName of "orders", this yields the exchange "orders_exchange", the retry
            // queue "orders_retry" and the retry exchange "orders_retry_exchange".
            string exchangeName = queueName + "_exchange";
            string retryQueueName = queueName + "_retry";
            _retryExchangeName = retryQueueName + "_exchange";
            // Used as the per-message expiration in milliseconds. The default of 300000 holds a
            // requeued message for five minutes.
            _retryDelay = retryDelay;

            ConnectionFactory connectionFactory = new ConnectionFactory
            {
                HostName = hostName,
                UserName = userName,
                Password = password,
                Port = port
            };
            // The connection is opened inside the constructor, so an unreachable host or bad
            // credentials make construction throw, and no instance is created.
            _connection = connectionFactory.CreateConnection();
            _channel = _connection.CreateModel();
            _properties = _channel.CreateBasicProperties();
            // true on line below makes the properties.Persistent = 2, meaning the message is stored to disk
            _properties.Persistent = true;

            // The work exchange and work queue are durable, and the queue is bound with an empty
            // routing key. Messages published to this exchange with an empty key, including
            // dead-lettered ones, therefore land in the work queue.
            _channel.ExchangeDeclare(exchangeName, "direct", true, false, null);
            _channel.QueueDeclare(_workQueueName, true, false, false, null);
            _channel.QueueBind(_workQueueName, exchangeName, string.Empty);

            // The dead-letter setting is applied to the retry queue, not the work queue. A message
            // whose expiration runs out in the retry queue is republished to the work exchange,
            // keeping its empty routing key, and so returns to the work queue.
            var workQueueArgs = new Dictionary<string, object>
            {
                {"x-dead-letter-exchange", exchangeName}
            };
            // The retry exchange is declared non-durable while the retry queue is durable.
            // Redeclaring either name with different settings from an existing one would make the
            // broker reject the declaration.
            _channel.ExchangeDeclare(_retryExchangeName, "direct", false, false, null);
            _channel.QueueDeclare(retryQueueName, true, false, false, workQueueArgs);
            _channel.QueueBind(retryQueueName, _retryExchangeName, string.Empty);
        }

        /// <summary>
        /// Current mode of operation 
        /// </summary>
        public QueueMode OperationalMode { get; private set; }

        /// <summary>
        /// Call to close the connection
        /// </summary>
        public void Close(ulong deliveryTag = 0, string messageToRequeue = "")
        {
            if (OperationalMode == QueueMode.Closed)
            {
                throw new InvalidOperationException("Channel has been closed; no operations allowed on closed channel.");
            }
            isChannelClosing = true;

            //If mode is receiving check acknowledgements before closing
            if (OperationalMode == QueueMode.Receiving)
            {
                try
                {
                    // The handler is removed before the pending tag is settled, so no new delivery
                    // reaches subscribers during shutdown. Any error from removing it is ignored.
                    _consumer.Received -= Consumer_Received;
                }
                catch
                {
                }

                //Acknowledge message if no requeue required
                if (deliveryTag > 0 && string.IsNullOrWhiteSpace(messageToRequeue))
                {
                    // Both branches require deliveryTag > 0, and the blank test on
                    // messageToRequeue picks exactly one of them. For example, tag 5 with ""
                    // acknowledges, while tag 5 with "retry me" republishes then acknowledges.
                    AcknowledgeMessage(deliveryTag);
                }

                //Requeue if required
                if (deliveryTag > 0 && !string.IsNullOrWhiteSpace(messageToRequeue))
                {
                    RequeueMessage(deliveryTag, messageToRequeue);
                }
            }

            //Close connection
            try
            {
                // Closing the connection also closes the channel. Messages that were delivered but
                // not acknowledged are returned to the queue by the broker. Errors are swallowed
                // so that the mode below still becomes Closed.
                _connection.Close();
            }
            catch
            {
            }

            OperationalMode = QueueMode.Closed;
        }

        /// <summary>
        /// The redelivery flag is stored before the mode checks. A call that throws, or that
        /// returns early because receiving has already started, still replaces the flag that
        /// Consumer_Received reads.
        /// </summary>
        public void StartReceiving(bool ignoreRedeliveredMessages = true)
        {
            ignoreRedeliveries = ignoreRedeliveredMessages;

            // Can't switch from closed to receive; have to open a new connection
            if (OperationalMode == QueueMode.Closed)
            {
                throw new InvalidOperationException("Channel has been closed; no operations allowed on closed channel.");
            }

            // Can't to switch from send mode to receive mode; need to open a new connection
            if (OperationalMode == QueueMode.Sending)
            {
                throw new InvalidOperationException("StartReceiving method is not allowed when in Sending mode.");
            }

            // Already set to receive mode; return
            if (OperationalMode == QueueMode.Receiving)
            {
                return;
            }

            OperationalMode = QueueMode.Receiving;
            // A prefetch of 1 means the broker sends one message at a time and holds the next
            // until the current one is acknowledged or requeued. A subscriber that never settles a
            // message therefore stalls the consumer.
            _channel.BasicQos(0, 1, false);
            _consumer = new EventingBasicConsumer(_channel);
            _consumer.Received += Consumer_Received;
            // autoAck is false, so every delivered message stays unacknowledged until
            // AcknowledgeMessage or RequeueMessage is called with its DeliveryTag.
            _channel.BasicConsume(_workQueueName, false, _consumer);
        }

        public void AcknowledgeMessage(ulong deliveryTag)
        {
            if (OperationalMode == QueueMode.Closed)
            {
                throw new InvalidOperationException("Channel has been closed; no operations allowed on closed channel.");
            }
            // The mode check means a delivery tag can only be settled after StartReceiving.
            if (OperationalMode == QueueMode.Sending || OperationalMode == QueueMode.Neutral)
            {
                throw new InvalidOperationException("AcknowledgeMessage method is only allowed when in Receiving mode.");
            }

            try
            {
                // With multiple set to false, only this one tag is acknowledged. Exceptions, such
                // as those from an already-closed channel, are swallowed, so a failed
                // acknowledgement is not reported to the caller.
                _channel.BasicAck(deliveryTag, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The first successful call fixes the mode to Sending, after which StartReceiving throws.
        /// </summary>
        public void SendMessage(string message)
        {
            if (OperationalMode == QueueMode.Closed)
            {
                throw new InvalidOperationException("Channel has been closed; no operations allowed on closed channel.");
            }
            if (OperationalMode == QueueMode.Receiving)
            {
                throw new InvalidOperationException("SendMessage method is not allowed when in Receiving mode.");
            }
            OperationalMode = QueueMode.Sending;
            byte[] serializedMessage = Encoding.UTF8.GetBytes(message);
            // The message is published through the default exchange with the queue name as the
            // routing key, so it reaches the work queue directly without passing through the named
            // work exchange.
            _channel.BasicPublish("", _workQueueName, _properties, serializedMessage);
        }

        /// <summary>
        /// The message argument becomes the new body, so a caller can change the content before the
        /// retry. Publishing happens first and acknowledgement second: if the publish throws, the
        /// original is left unacknowledged rather than being lost.
        /// </summary>
        public void RequeueMessage(ulong deliveryTag, string message)
        {
            if (OperationalMode == QueueMode.Closed)
            {
                throw new InvalidOperationException("Channel has been closed; no operations allowed on closed channel.");
            }
            if (OperationalMode == QueueMode.Sending || OperationalMode == QueueMode.Neutral)
            {
                throw new InvalidOperationException("RequeueMessage method is only allowed when in Receiving mode.");
            }
            byte[] serializedMessage = Encoding.UTF8.GetBytes(message);
            var rp = _channel.CreateBasicProperties();
            rp.Persistent = true;
            // RabbitMQ expects the expiration as a string of milliseconds, so a retryDelay of
            // 300000 becomes "300000".
            rp.Expiration = _retryDelay.ToString();
            // The empty routing key matches the retry queue's binding. The message then waits
            // there until it expires and is dead-lettered back to the work exchange.
            _channel.BasicPublish(_retryExchangeName, string.Empty, rp, serializedMessage);
            // Acknowledging removes the original delivery from the work queue now that its copy is
            // parked in the retry queue.
            AcknowledgeMessage(deliveryTag);
        }

        private void Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            // During Close, incoming deliveries are neither raised nor acknowledged. The broker
            // returns them to the queue when the connection closes.
            if (isChannelClosing)
            {
                return;
            }
            
            // When redeliveries are ignored, a redelivered message is acknowledged and discarded
            // without ever reaching MessageReceived.
            if (ignoreRedeliveries && e.Redelivered)
            {
                AcknowledgeMessage(e.DeliveryTag);
                return;
            }

            var args = new RabbitMQConsumerMessage
            {
                DeliveryTag = e.DeliveryTag,
                Message = Encoding.UTF8.GetString(e.Body.ToArray()),
                IsRedelivered = e.Redelivered
            };

            // If there are no subscribers, the message stays unacknowledged. Because prefetch is
            // 1, no further messages arrive until it is settled.
            this.MessageReceived?.Invoke(this, args);
        }       
    }

    /// <summary>
    /// Carries the delivery tag that a subscriber must pass back to AcknowledgeMessage,
    /// RequeueMessage or Close to settle the message.
    /// </summary>
    public class RabbitMQConsumerMessage
    {
        public ulong DeliveryTag { get; set; }

        public string Message { get; set; }

        public bool IsRedelivered { get; set; }
    }
}

namespace Trace.Common.Queues.Messages
{
    /// <summary>
    /// A new instance starts with both flags set to true. A sender that leaves them unset therefore
    /// asks for the source to be moved and deleted after conversion.
    /// </summary>
    public class AudioConversionMessage
    {
        public string SourceFilePath { get; set; }
        public int TrackingNumber { get; set; }
        public string ConvertFromAudioFormatType { get; set; }
        public string ConvertToAudioFormatType { get; set; }
        public string OutputFilePath { get; set; }
        public int ConvertToBitRate { get; set; }
        public bool MoveToTransactionFolder { get; set; } = true;
        public bool DeleteSourceFileAfterConversion { get; set; } = true;
    }

    /// <summary>
    /// Shared fields for the document-indexing messages that derive from this class.
    /// AbortAfterTimestamp may be null.
    /// </summary>
    public class AzureDocumentIndexingMessageBase
    {
        public int TrackingNumber { get; set; }
        public DateTime? AbortAfterTimestamp { get; set; }
    }

    public class AzureDocumentIndexingDeleteDocumentMessage : AzureDocumentIndexingMessageBase
    {
        public string DocumentId { get; set; }
    }

    public class AzureDocumentIndexingDownloadResultsMessage : AzureDocumentIndexingMessageBase
    {
        public string DocumentId { get; set; }
    }

    public class CallCopyExportMessage
    {
        public string CollectorServerPort { get; set; }
        public string UniqueField { get; set; }
        public string UniqueId { get; set; }
        public string Format { get; set; }
        public string DestinationPath { get; set; }
    }

    public class ConnectS3File
    {
        public string ContactId { get; set; }
        public string RecordingPath { get; set; }
        public int TrackingNumber { get; set; }
    }

    public class DocumentConversionMessage
    {
        public int TrackingNumber { get; set; }
        public string TransactionType { get; set; }
        public string TransactionSubType { get; set; }
    }

    /// <summary>
    /// Page is nullable, so a mapping can exist without a page number.
    /// </summary>
    public class DocumentIdMapping
    {
        public int TrackingNumber { get; set; }
        public int? Page { get; set; }
        public string DocumentId { get; set; }
        public string DocumentUrl { get; set; }
    }

    public class DocumentIndexingStartAnalysisMessage : AzureDocumentIndexingMessageBase
    {
        public string Dnis { get; set; }
        public int Attempts { get; set; }
    }

    public class AzureDocumentIndexingUpdateTransactionStatusMessage : AzureDocumentIndexingMessageBase
    {
        public Transactions.DocumentIndexingStatus Status { get; set; }
        public string DocumentId { get; set; }
    }

    public class MovieBuilderMessage
    {
        public int ServerId { get; set; }
        public int TrackingNumber { get; set; }
        public string UserId { get; set; }
        public string CallType { get; set; }
        public DateTime CallStart { get; set; }
        public DateTime RecordingStart { get; set; }
        public DateTime RecordingEnd { get; set; }
        public int RecordingLength { get; set; }
        public int CallDuration { get; set; }
    }

    public class ArchiveOnDemandMessage
    {
        public int TrackingNumber { get; set; }
        public ArchiveOnDemandTypes ArchiveOperationType { get; set; }
        public bool OverrideHold { get; set; }
    }

    /// <summary>
    /// Destinations is an enumerable of strings, and Coversheet supplies the text produced by
    /// GetMessageBody.
    /// </summary>
    public class EmailMessage
    {
        public int SourceTrackingNumber { get; set; }
        public string SendingTeam { get; set; }
        public bool IsUsingAllPages { get; set; }
        public string PageRange { get; set; }
        public bool IsAddingAttachment { get; set; }
        public int AttachmentId { get; set; }
        public AttachmentPositions AttachmentPosition { get; set; }
        public IEnumerable<string> Destinations { get; set; }
        public EmailMessageBody Coversheet { get; set; }
        public bool IsAudio { get; set; }
        public string SendingUserId { get; set; }
        public string SendingUserName { get; set; }
        public string SendingUserEmail { get; set; }

        /// <summary>
        /// Coversheet must not be null, or reading IsMessageSelected throws a
        /// NullReferenceException. When IsMessageSelected is false, the result is an empty string.
        /// </summary>
        public string GetMessageBody()
        {
            var sb = new System.Text.StringBuilder();
            if (this.Coversheet.IsMessageSelected)
            {
                // Each field becomes one "Label: value" line ending in Environment.NewLine, and a
                // null value concatenates as nothing. For example, a Subject of "Lab results"
                // produces the line "Subject: Lab results".
                sb.Append("To: " + this.Coversheet.To + Environment.NewLine);
                sb.Append("Location: " + this.Coversheet.ToLocation + Environment.NewLine);
                sb.Append("Subject: " + this.Coversheet.Subject + Environment.NewLine);
                sb.Append("From: " + this.Coversheet.From + Environment.NewLine);
                sb.Append("From Location: " + this.Coversheet.FromLocation + Environment.NewLine);
                sb.Append("Notes: " + this.Coversheet.Notes + Environment.NewLine);
            }
            else
            {
                sb.Append(string.Empty);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// EmailMessageBody is the only class here marked Serializable.
    /// </summary>
    [Serializable]
    public class EmailMessageBody
    {
        public string From { get; set; }
        public string To { get; set; }
        public string ToLocation { get; set; }
        public string Subject { get; set; }
        public string FromLocation { get; set; }
        public string Notes { get; set; }
        public bool IsMessageSelected { get; set; }
    }

    public class EventMessage
    {
        public Common.EventActions.EventTrigger Trigger { get; set; }
        /// <summary>
        /// Maps event properties to string values. Using a Dictionary means each property can
        /// appear at most once.
        /// </summary>
        public Dictionary<Common.EventActions.EventProperty, string> Properties { get; set; }
    }

    public class FaxForwardMessage
    {
        public int SourceTrackingNumber { get; set; }
        public string SendingUser { get; set; }
        public string SendingTeam { get; set; }
        public bool IsConfirmationFax { get; set; }
        public bool IsUsingAllPages { get; set; }
        public string PageRange { get; set; }
        public bool IsAddingAttachment { get; set; }
        public int AttachmentId { get; set; }
        public AttachmentPositions AttachmentPosition { get; set; }
        public IEnumerable<string> FaxNumbers { get; set; }
        public Transactions.Faxes.FaxCoverSheet Coversheet { get; set; }
    }

    public class ManualPatientIndex
    {
        public int TrackingNumber { get; set; }
        public int? PatientVisitId { get; set; }
        public int PatientNumber { get; set; }
    }

    public class SecureSendRequestForm
    {
        public bool IsPhone { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public string RequestingUserId { get; set; }
    }

    public class SimpleEmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsHtml { get; set; }
        public string SenderEmail { get; set; }
        public List<string> RecipientEmails { get; set; }
    }

    public class UnassignedHl7PatientIndex
    {
        public int TrackingNumber { get; set; }
        public int Hl7PatientVisitId { get; set; }
        public int PatientNumber { get; set; }
    }
}

namespace Trace.Common.Patients
{
    /// <summary>
    /// A flat patient record. Date and id fields fall back to their default values when the source
    /// column is null, as LoadFromRow shows.
    /// </summary>
    public class ConfirmationPatientOnly
    {
        public int VisitID { get; set; }
        public int HL7VisitID { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string AccountNumber { get; set; }
        public string MedicalRecordNumber { get; set; }
        public DateTime DOB { get; set; }
        public DateTime AdmitDate { get; set; }
        public string InsuranceCompanyName { get; set; }
        public string PolicyNumber { get; set; }
        public string SiteID { get; set; }

        [Obsolete("Note: replace method with an async getter not using DataSets")]
        public static ConfirmationPatientOnly GetIndexedPatient(int trackingNumber, int patientNumber, string connectionString)
        {
            // The connection string is passed through SanitizeConnectionString before each data
            // access call.
            var ids = Trace.Common.Patients.DataAccess.PatientDataAccess.GetPatientVisitIds(trackingNumber, patientNumber, connectionString.SanitizeConnectionString());
            // When neither visit id is present, the method returns null without querying for a
            // patient.
            if (ids.IsHL7_VisitIDNull() && ids.IsVisitIDNull())
            {
                return null;
            }
            // An HL7 visit id takes precedence. Only when HL7_VisitID is null is the regular
            // VisitID used: for example, a null HL7 id with VisitID 42 looks up visit 42.
            var row = (ids.IsHL7_VisitIDNull() ?
                            Trace.Common.Patients.DataAccess.PatientDataAccess.GetPatientByVisitID(ids.VisitID, connectionString.SanitizeConnectionString())
                            :
                            Trace.Common.Patients.DataAccess.PatientDataAccess.GetPatientByHL7VisitID(ids.HL7_VisitID, connectionString.SanitizeConnectionString())
                      );
            return LoadFromRow(row);
        }

        [Obsolete("Note: replace method with an async getter not using DataSets")]
        public static string GetPatientComments(int trackingNumber, int patientNumber, string connectionString)
        {
            // Returns whatever note GetPatientNote produces for the tracking and patient number
            // pair.
            return Trace.Common.Patients.DataAccess.PatientDataAccess.GetPatientNote(trackingNumber, patientNumber, connectionString.SanitizeConnectionString());
        }

        [Obsolete("Note: replace method with an async getter not using DataSets")]
        private static ConfirmationPatientOnly LoadFromRow(Trace.Common.Patients.DataAccess.PatientDataSet.PatientsRow row)
        {
            // A null row yields null, so GetIndexedPatient also returns null when the visit lookup
            // finds no patient.
            if (row == null) return null;
            var o = new ConfirmationPatientOnly();

            // Null string columns become string.Empty, while null date and id columns are skipped.
            // A skipped column leaves DateTime.MinValue or 0, which callers cannot tell apart from
            // a stored value.
            o.AccountNumber = (row.IsPatientAccountNumberNull()) ? string.Empty : row.PatientAccountNumber;
            if (!row.IsAdmitDateNull()) o.AdmitDate = row.AdmitDate;
            if (!row.IsPatientDobNull()) o.DOB = row.PatientDob;
            o.FirstName = (row.IsPatientFirstNameNull()) ? string.Empty : row.PatientFirstName;
            o.FullName = (row.IsPatientNameNull()) ? string.Empty : row.PatientName;
            if (!row.IsHL7_VisitIDNull()) o.HL7VisitID = row.HL7_VisitID;
            o.InsuranceCompanyName = (row.IsInsuranceCompanyNameNull()) ? string.Empty : row.InsuranceCompanyName;
            o.LastName = (row.IsPatientLastNameNull()) ? string.Empty : row.PatientLastName;
            o.MedicalRecordNumber = (row.IsMedicalRecordNumberNull()) ? string.Empty : row.MedicalRecordNumber;
            o.PolicyNumber = (row.IsPolicyNumberNull()) ? string.Empty : row.PolicyNumber;
            o.SiteID = (row.IsSiteIDNull()) ? string.Empty : row.SiteID;
            if (!row.IsVisitIDNull()) o.VisitID = row.VisitID;

            return o;
        }
    }
}
#pragma warning restore
