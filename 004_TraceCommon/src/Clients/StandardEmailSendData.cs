/*
 * Carries an email's subject, body and recipient addresses.
 */
using System.Collections.Generic;

namespace Trace.Common.Clients
{
    public class StandardEmailSendData
    {
        /// <summary>
        /// Starts with an empty recipient list so callers can add addresses without a null check.
        /// </summary>
        public StandardEmailSendData()
        {
            EmailRecipients = new List<string>();
        }

        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public List<string> EmailRecipients { get; set; }
    }
}
