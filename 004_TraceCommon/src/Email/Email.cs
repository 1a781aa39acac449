using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Net.Mail;
using System.Text;
using Amazon;
using Amazon.SimpleEmail;
using Amazon.SimpleEmail.Model;
using Newtonsoft.Json;
using Trace.Common.Email.DataAccess;
using Trace.Common.Queues;
using Trace.Common.Queues.Messages;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Destination = Amazon.SimpleEmail.Model.Destination;
using Message = Amazon.SimpleEmail.Model.Message;

namespace Trace.Common.Email
{
    /// <summary>
    /// Encapsulates e-mail dispatching functionality.
    /// </summary>
    public class Email
    {
        /// <summary>
        /// Handles connection to SMTP host
        /// </summary>
        readonly SmtpClient hostConnection;

        /// <summary>
        /// Holds Email sender information
        /// </summary>
        protected MailAddress senderAddress;

        /// <summary>
        /// True sends through the SMTP client; false sends through Amazon SES and leaves
        /// hostConnection null.
        /// </summary>
        private bool UseLocalMailServer { get; set; }

        /// <summary>
        /// Holds Email recipient(s) information
        /// </summary>
        protected readonly List<MailAddress> recipientList = new List<MailAddress>();

        /// <summary>
        /// Messages waiting to be sent by the background SMTP send
        /// </summary>
        private readonly Queue<MailMessage> pendingMessages = new Queue<MailMessage>();

        /// <summary>
        /// True while the background SMTP send is running
        /// </summary>
        private bool sendInProgress;

        /// <summary>
        /// Initialize class properties;
        /// </summary>
        /// <param name="serverAddress">SMTP server's address</param>
        /// <param name="useLocalMailServer"></param>
        public Email(string serverAddress, bool useLocalMailServer = false)
        {
            // Only the SMTP path creates a client; in SES mode serverAddress is ignored.
            UseLocalMailServer = useLocalMailServer;

            if (UseLocalMailServer)
            {
                hostConnection = new SmtpClient(serverAddress);
                // The empty handler is attached only to the SMTP client.
                hostConnection.SendCompleted += hostConnection_SendCompleted;
            }
        }

        /// <summary>
        /// Gets Sender's address info
        /// </summary>
        /// <returns>Sender's address info</returns>
        public MailAddress GetSender()
        {
            return senderAddress;
        }

        /// <summary>
        /// Sets Sender's address
        /// </summary>
        /// <param name="sender">Sender's address</param>
        public void SetSender(string sender)
        {
            // An empty string is rejected here before the MailAddress parser runs; bad formats
            // still throw from MailAddress.
            if (string.IsNullOrEmpty(sender))
                throw new ArgumentNullException("sender", "Sender cannot be null or empty");

            senderAddress = new MailAddress(sender);
        }

        /// <summary>
        /// Sets Sender's address
        /// </summary>
        /// <param name="sender">Sender's email address</param>
        public void SetSender(MailAddress sender)
        {
            if (sender == null)
                throw new ArgumentNullException("sender", "Sender cannot be null or empty");

            senderAddress = sender;
        }

        /// <summary>
        /// Adds a single Recipient's address to recipient list
        /// </summary>
        /// <param name="recipient">Recipient's address</param>
        public void AddRecipient(string recipient)
        {
            if (string.IsNullOrEmpty(recipient))
                throw new ArgumentNullException("recipient", "Recipient cannot be null or empty");

            // Recipients accumulate across sends until ClearRecipients is called.
            recipientList.Add(new MailAddress(recipient));
        }


        /// <summary>
        /// Adds a single Recipient's address to recipient list
        /// </summary>
        /// <param name="recipient">Recipient's email</param>
        public void AddRecipient(MailAddress recipient)
        {
            if (recipient == null)
                throw new ArgumentNullException("recipient", "Recipient cannot be null or empty");

            recipientList.Add(recipient);
        }

        /// <summary>
        /// Adds a collection of MailAddress to Recipient list
        /// </summary>
        /// <param name="recipients">A string collection of recipient's addresses</param>
        public void AddRecipients(Collection<MailAddress> recipients)
        {
            if (recipients == null)
                throw new ArgumentNullException("recipients", "Recipients cannot be null or empty");

            recipientList.AddRange(recipients);
        }

        /// <summary>
        /// Adds a collection of strings to Recipient list
        /// </summary>
        /// <param name="recipients">A string collection of recipient's addresses</param>
        public void AddRecipients(Collection<string> recipients)
        {
            if (recipients == null)
                throw new ArgumentNullException("recipients", "Recipients cannot be null or empty");

            foreach (var address in recipients)
            {
                // Each string is parsed by MailAddress, so a malformed entry throws partway
                // through, leaving the earlier entries added.
                recipientList.Add(new MailAddress(address));
            }
        }

        /// <summary>
        /// Used if the recipient list needs to be cleared before sending
        /// </summary>
        public void ClearRecipients()
        {
            recipientList.Clear();
        }

        /// <summary>
        /// Sends email as HTML
        /// </summary>
        /// <param name="body">Message Body</param>
        /// <param name="subject">Email Subject</param>
        public void SendAsHtml(string body, string subject)
        {

            // From may be null if SetSender was never called.
            var message = new MailMessage
            {
                From = senderAddress,
                Body = body,
                IsBodyHtml = true,
                Subject = subject,
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8,
            };

            // Asynchronous on the SMTP path; errors do not reach this caller.
            Send(message);
        }

        /// <summary>
        /// Sends email as HTML
        /// </summary>
        /// <param name="body">Message Body</param>
        /// <param name="subject">Email Subject</param>
        public void SendAsHtmlSynchronous(string body, string subject)
        {

            var message = new MailMessage
            {
                From = senderAddress,
                Body = body,
                IsBodyHtml = true,
                Subject = subject,
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8,
            };

            // Blocks until the SMTP server accepts the message, so errors reach the caller.
            SendSync(message);
        }

        /// <summary>
        /// Gets a mail message with sender already encoded for sending later
        /// </summary>
        /// <param name="body">Message Body</param>
        /// <param name="subject">Email Subject</param>
        /// <param name="isHtml">Whether the body is HTML</param>
        /// <returns>Mail Message ready for sending</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public MailMessage GetMailMessage(string body, string subject, bool isHtml)
        {
            // Fails early here instead of producing a message with no sender.
            if (senderAddress == null)
                throw new InvalidOperationException("When using this method, call SetSender() to set the From address before calling this method.");

            return GetMailMessage(senderAddress, body, subject, isHtml);
        }

        /// <summary>
        /// Gets a mail message ready for sending later
        /// </summary>
        /// <param name="from"></param>
        /// <param name="body">Message Body</param>
        /// <param name="subject">Email Subject</param>
        /// <param name="isHtml">Whether the body is HTML</param>
        /// <returns>Mail Message ready for sending</returns>
        public MailMessage GetMailMessage(MailAddress from, string body, string subject, bool isHtml)
        {
            return new MailMessage
            {
                From = from,
                Body = body,
                IsBodyHtml = isHtml,
                Subject = subject,
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8,
            };
        }

        /// <summary>
        /// Sends email as TEXT
        /// </summary>
        /// <param name="body">Message Body</param>
        /// <param name="subject">Email Subject</param>
        public void SendAsText(string body, string subject)
        {
            var message = new MailMessage
            {
                From = senderAddress,
                Body = body,
                IsBodyHtml = false,
                Subject = subject,
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8,
            };

            Send(message);
        }

        /// <summary>
        /// Does the actual sending of email
        /// </summary>
        /// <param name="message">Holds information about email message</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="SmtpException"></exception>
        /// <exception cref="SmtpFailedRecipientException"></exception>
        /// <exception cref="SmtpFailedRecipientsException"></exception>
        public void Send(MailMessage message)
        {
            // The SMTP path appends every stored recipient to message.To, so sending the same
            // message object twice adds the recipients again.
            if (UseLocalMailServer)
            {
                if (message.From == null)
                    message.From = senderAddress;

                message.BodyEncoding = Encoding.UTF8;
                message.SubjectEncoding = Encoding.UTF8;
                foreach (var address in recipientList)
                {
                    message.To.Add(address);
                }

                // Fire-and-forget; the SmtpClient sends one message at a time, so messages are
                // queued and sent in turn on a background thread.
                lock (pendingMessages)
                {
                    pendingMessages.Enqueue(message);
                    if (sendInProgress)
                    {
                        return;
                    }
                    sendInProgress = true;
                }

                System.Threading.ThreadPool.QueueUserWorkItem(_ => SendPending());
            }
            else
            {
                // The SES path sends one request per recipient from a fixed sender address,
                // ignoring message.From, CC, BCC and attachments.
                foreach (var recipient in recipientList)
                {
                    SendAmazonEmail(recipient.Address, "no-reply@mailer.example", message.Subject, message.Body, message.IsBodyHtml);
                }
            }
        }

        /// <summary>
        /// Does the actual sending of email synchronously
        /// </summary>
        /// <param name="message">Holds information about email message</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="SmtpException"></exception>
        /// <exception cref="SmtpFailedRecipientException"></exception>
        /// <exception cref="SmtpFailedRecipientsException"></exception>
        public void SendSync(MailMessage message)
        {
            if (UseLocalMailServer)
            {
                if (message.From == null)
                    message.From = senderAddress;

                message.BodyEncoding = Encoding.UTF8;
                message.SubjectEncoding = Encoding.UTF8;
                foreach (var address in recipientList)
                {
                    message.To.Add(address);
                }

                // Blocks; SMTP exceptions propagate to the caller.
                hostConnection.Send(message);
            }
            else
            {
                foreach (var recipient in recipientList)
                {
                    SendAmazonEmail(recipient.Address, "no-reply@mailer.example", message.Subject, message.Body, message.IsBodyHtml);
                }
            }
        }

        /// <summary>
        /// Does the actual sending of email with an attachment
        /// </summary>
        /// <param name="message">Holds information about email message</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="SmtpException"></exception>
        /// <exception cref="SmtpFailedRecipientException"></exception>
        /// <exception cref="SmtpFailedRecipientsException"></exception>
        public void SendWithAttachments(MailMessage message, IEnumerable<string> recipients)
        {
            // Does nothing at all when UseLocalMailServer is false.
            if (UseLocalMailServer)
            {
                foreach (var recipient in recipients)
                {
                    // One send per recipient, clearing To each time so that each message has a
                    // single addressee.
                    message.To.Add(recipient);
                    hostConnection.Send(message);
                    message.To.Clear();
                }
            }
        }

        /// <summary>
        /// Sends one SES request and logs any failure instead of throwing, so callers never see
        /// delivery errors.
        /// </summary>
        public static void SendAmazonEmail(string toAddress, string fromAddress, string messageSubject, string messageBody, bool isHtml)
        {
            var dest = new Destination
            {
                ToAddresses = new List<string>
                {
                    toAddress
                }
            };

            var subject = new Content(messageSubject);
            var textBody = new Content(messageBody);

            var body = new Body();

            // SES receives either an HTML or a text body, never both.
            if (isHtml)
            {
                body.Html = textBody;
            }
            else
            {
                body.Text = textBody;
            }

            var message = new Message(subject, body);

            var requestObj = new SendEmailRequest(fromAddress, dest, message);

            // Uses the US West (Oregon) region and the SDK's default credential lookup.
            var client = new AmazonSimpleEmailServiceClient(RegionEndpoint.USWest2); // US West (Oregon)

            try
            {
                client.SendEmail(requestObj);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CoreLibrary, "LandaRenCoreEmail.SendAmazonEmail", "Cannot send email to " + toAddress, ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// A pass through method for the MessageQueue that does the lazy work of creating the
        /// message for SystemEmail, serializing it, and queuing it.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="message"></param>
        /// <param name="recipientsList"></param>
        /// <param name="isHtml"></param>
        /// <param name="senderEmail"></param>
        public static void QueueSimpleEmail(string aldavoConnectionString, string subject, string message, List<string> recipientsList, bool isHtml = false, string senderEmail = null)
        {
            // Throws instead of silently dropping when the queue is missing, unlike the
            // system-events queue.
            var queue = MessageQueue.GetMessageQueue("simpleemail", aldavoConnectionString);

            if (queue == null)
            {
                throw new InvalidOperationException("A queue by the name 'simpleemail' has not been created. Add to the message queuing system.");
            }

            //Send message
            string serialzedMessage = JsonConvert.SerializeObject(new SimpleEmailMessage
                                                             {
                                                                 Subject = subject,
                                                                 Body = message,
                                                                 IsHtml = isHtml,
                                                                 SenderEmail = senderEmail,
                                                                 RecipientEmails = recipientsList
                                                             });

            // The queue consumer must deserialize this JSON as SimpleEmailMessage.
            queue.SendMessage(serialzedMessage);
        }

        /// <summary>
        /// Cancels email sending if initiatilized sending is asynchronous.
        /// </summary>
        public void CancelSend()
        {
            // Does nothing in SES mode, where there is no client to cancel.
            if (UseLocalMailServer)
            {
                hostConnection.SendAsyncCancel();
            }
        }

        private void hostConnection_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //Method intentionally left empty.
        }

        private void SendPending()
        {
            while (true)
            {
                MailMessage next;
                lock (pendingMessages)
                {
                    if (pendingMessages.Count == 0)
                    {
                        sendInProgress = false;
                        return;
                    }
                    next = pendingMessages.Dequeue();
                }

                try
                {
                    hostConnection.Send(next);
                }
                catch (Exception ex)
                {
                    Log.LogException(ApplicationEnum.CoreLibrary, "LandaRenCoreEmail.Send", "Cannot send email", ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        public static DataTable GetRecipientListForUser(string userId, string aldavoConnectionString)
        {
            // The connection string is passed through SanitizeConnectionString before use.
            EmailDataAccess emailDataAccess = new EmailDataAccess(aldavoConnectionString.SanitizeConnectionString());
            return emailDataAccess.GetRecipientListForUser(userId);
        }
    }
}
