/*
 * Runs Email against a minimal SMTP server played by a loopback TcpListener. ReceiveMessages
 * starts listening before it returns, so each test calls it before sending and awaits the captured
 * text afterwards. The tests cover a synchronous send, two sends issued back to back without
 * waiting, and an Email built with a null host, which must still reach the sink with a fixed
 * sender address.
 */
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
    /// Sends through an SMTP sink on the port the test App.config names for
    /// localhost (system.net/mailSettings).
    /// </summary>
    public class EmailTests
    {
        /// <summary>
        /// The listener and the sends meet only if this number matches the port in that config.
        /// </summary>
        private const int SinkPort = 2525;

        [Fact]
        public async Task SmtpPathDeliversToTheLocalServer()
        {
            // The listener is already started when this returns, so the send below finds the port
            // open.
            var received = ReceiveMessages();
            var email = new Email("localhost", useLocalMailServer: true);
            email.SetSender("trace@hospital.example");
            email.AddRecipient("nurse@hospital.example");

            // The synchronous send finishes before the await, so the sink has the whole session by
            // then.
            email.SendAsHtmlSynchronous("<p>Chart ready</p>", "Tracking 4711");

            var text = await received;
            Assert.Contains("RCPT TO:<nurse@hospital.example>", text);
            Assert.Contains("Tracking 4711", text);
        }

        [Fact]
        public async Task SmtpPathSendsASecondMessageWhileTheFirstIsPending()
        {
            // Two sessions are expected, and the sink serves them one at a time, so the second
            // connection is handled only after the first ends with QUIT.
            var received = ReceiveMessages(2);
            var email = new Email("localhost", useLocalMailServer: true);
            email.SetSender("trace@hospital.example");
            email.AddRecipient("nurse@hospital.example");

            // SendAsHtml returns without waiting, so the second message is handed over while the
            // first may still be in flight. Both subjects must appear in the combined log.
            email.SendAsHtml("<p>Chart ready</p>", "Tracking 4713");
            email.SendAsHtml("<p>Chart ready</p>", "Tracking 4714");

            var text = await received;
            Assert.Contains("Tracking 4713", text);
            Assert.Contains("Tracking 4714", text);
        }

        [Fact]
        public async Task SesPathSendsFromTheFixedSender()
        {
            var received = ReceiveMessages();
            var email = new Email(null);
            email.AddRecipient("nurse@hospital.example");

            // The address passed here is not the one sent; the expected MAIL FROM is the fixed
            // no-reply address.
            email.SendSync(email.GetMailMessage(new System.Net.Mail.MailAddress("ignored@hospital.example"), "Chart ready", "Tracking 4712", false));

            var text = await received;
            Assert.Contains("MAIL FROM:<no-reply@mailer.example>", text);
            Assert.Contains("RCPT TO:<nurse@hospital.example>", text);
            Assert.Contains("Tracking 4712", text);
        }

        /// <summary>
        /// Accepts up to the given number of SMTP sessions, one after another, each within ten
        /// seconds, and returns their commands and message text, or null when nothing connects.
        /// </summary>
        private static Task<string> ReceiveMessages(int sessions = 1)
        {
            var listener = new TcpListener(IPAddress.Loopback, SinkPort);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    var log = new StringBuilder();
                    for (var session = 0; session < sessions; session++)
                    {
                        // Each session gets up to ten seconds to connect. On a timeout, the loop
                        // stops waiting for any later sessions.
                        var accept = listener.AcceptTcpClientAsync();
                        if (!accept.Wait(10000))
                        {
                            break;
                        }

                        using (var client = accept.Result)
                        using (var stream = client.GetStream())
                        using (var reader = new StreamReader(stream, Encoding.ASCII))
                        using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                        {
                            // The 220 greeting goes first because an SMTP client waits for it
                            // before sending any command.
                            writer.WriteLine("220 localhost");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                log.AppendLine(line);
                                var command = line.ToUpperInvariant();
                                // After DATA, every line up to a lone "." is message content and
                                // is logged, then 250 confirms it. QUIT ends the session with 221,
                                // and any other command gets 250.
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
                        }
                    }
                    // When nothing was received the result is null, which makes the callers'
                    // Contains assertions fail.
                    return log.Length == 0 ? null : log.ToString();
                }
                finally
                {
                    // Stopping in finally frees the port even when reading from a client throws.
                    listener.Stop();
                }
            });
        }
    }
}
