/*
 * Holds a transaction's tracking number, date, type code and pages, and flags audio types.
 */
using System;

namespace Trace.Integration.Export.Transactions
{
    public class BasicTransactionInfo
    {
        public int TrackingNumber { get; set; }
        public DateTime TransactionDate { get; set; }

        public bool IsAudio
        {
            get
            {
                // IndexOf matches strings exactly and with case, so "MC" gives true while "mc" or
                // a null TransactionType gives false.
                var audioFormats = new[] { "MC", "CCM", "AV" };
                return Array.IndexOf(audioFormats, TransactionType) > -1;
            }
        }

        public string TransactionType { get; set; }
        public string Pages { get; set; }
    }
}
