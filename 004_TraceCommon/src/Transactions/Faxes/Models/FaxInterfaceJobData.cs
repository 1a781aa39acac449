/*
 * Holds one fax job record: a tracking number, an external job ID, its interface and submission
 * time.
 */
using System;

namespace Trace.Common.Transactions.Faxes.Models
{
    public class FaxInterfaceJobData
    {
        public int FaxInterfaceJobID { get; set; }

        public int TrackingNumber { get; set; }

        public string FaxJobID { get; set; }

        public DateTime DateSubmitted { get; set; }

        public int InterfaceID { get; set; }
    }
}
