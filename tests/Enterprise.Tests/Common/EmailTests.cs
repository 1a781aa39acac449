using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Email = Trace.Common.Email.Email;

namespace Enterprise.Tests.Common
{
    /// <summary>
    /// Sends through a one-message SMTP sink on the port the test App.config names for
    /// localhost (system.net/mailSettings).
    /// </summary>
    public class EmailTests
    {
        private const int SinkPort = 2525;

        [Fact]
        public async Task SmtpPathDeliversToTheLocalServer()
        {
            var received = ReceiveOneMessage();
            var email = new Email("localhost", useLocalMailServer: true);
            email.SetSender("trace@hospital.example");
            email.AddRecipient("nurse@hospital.example");

            email.SendAsHtmlSynchronous("<p>Chart ready</p>", "Tracking 4711");

            var text = await received;
            Assert.Contains("RCPT TO:<nurse@hospital.example>", text);
            Assert.Contains("Tracking 4711", text);
        }

        [Fact]
        public async Task SesPathSendsFromTheFixedSender()
        {
            var received = ReceiveOneMessage();
            var email = new Email(null);
            email.AddRecipient("nurse@hospital.example");

            email.SendSync(email.GetMailMessage(new System.Net.Mail.MailAddress("ignored@hospital.example"), "Chart ready", "Tracking 4712", false));

            var text = await received;
            Assert.Contains("MAIL FROM:<no-reply@mailer.example>", text);
            Assert.Contains("RCPT TO:<nurse@hospital.example>", text);
            Assert.Contains("Tracking 4712", text);
        }

        /// <summary>
        /// Accepts one SMTP session within ten seconds and returns its commands and message text,
        /// or null when nothing connects.
        /// </summary>
        private static Task<string> ReceiveOneMessage()
        {
            var listener = new TcpListener(IPAddress.Loopback, SinkPort);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    var accept = listener.AcceptTcpClientAsync();
                    if (!accept.Wait(10000))
                    {
                        return null;
                    }

                    using (var client = accept.Result)
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        var log = new StringBuilder();
                        writer.WriteLine("220 localhost");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            log.AppendLine(line);
                            var command = line.ToUpperInvariant();
                            if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go ahead");
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    log.AppendLine(line);
                                }
                                writer.WriteLine("250 queued");
                            }
                            else if (command.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                writer.WriteLine("250 ok");
                            }
                        }
                        return log.ToString();
                    }
                }
                finally
                {
                    listener.Stop();
                }
            });
        }
    }
}
