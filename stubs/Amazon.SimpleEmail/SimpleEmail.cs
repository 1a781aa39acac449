// Stand-in for the AWS SDK's Amazon Simple Email Service client (Amazon.SimpleEmail, not served
// here): the members Trace.Common's Email calls. SendEmail hands the message to the SMTP host that
// the program's configuration names (system.net/mailSettings/smtp), instead of to Amazon SES; the
// region is not used.
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using Amazon.SimpleEmail.Model;

namespace Amazon
{
    public class RegionEndpoint
    {
        public static readonly RegionEndpoint USWest2 = new RegionEndpoint();
    }
}

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceClient
    {
        public AmazonSimpleEmailServiceClient(RegionEndpoint region)
        {
        }

        /// <summary>
        /// Returns nothing, where the SDK's SendEmail returns a SendEmailResponse carrying the
        /// message ID.
        /// </summary>
        public void SendEmail(SendEmailRequest request)
        {
            using (var mail = new MailMessage { From = new MailAddress(request.Source) })
            using (var smtp = new SmtpClient())
            {
                foreach (var address in request.Destination.ToAddresses)
                {
                    mail.To.Add(address);
                }

                mail.Subject = request.Message.Subject?.Data;
                mail.SubjectEncoding = Encoding.UTF8;
                mail.BodyEncoding = Encoding.UTF8;
                // When both Html and Text are set, only the HTML is sent here, whereas SES sends
                // both as alternative parts of one message.
                mail.IsBodyHtml = request.Message.Body.Html != null;
                mail.Body = (request.Message.Body.Html ?? request.Message.Body.Text)?.Data;
                smtp.Send(mail);
            }
        }
    }
}

namespace Amazon.SimpleEmail.Model
{
    public class Destination
    {
        public List<string> ToAddresses { get; set; } = new List<string>();
    }

    public class Content
    {
        public Content(string data)
        {
            Data = data;
        }

        public string Data { get; set; }
    }

    public class Body
    {
        public Content Html { get; set; }
        public Content Text { get; set; }
    }

    public class Message
    {
        public Message(Content subject, Body body)
        {
            Subject = subject;
            Body = body;
        }

        public Content Subject { get; set; }
        public Body Body { get; set; }
    }

    public class SendEmailRequest
    {
        public SendEmailRequest(string source, Destination destination, Message message)
        {
            Source = source;
            Destination = destination;
            Message = message;
        }

        public string Source { get; set; }
        public Destination Destination { get; set; }
        public Message Message { get; set; }
    }
}
