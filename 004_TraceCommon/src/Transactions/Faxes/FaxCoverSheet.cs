/*
 * A serializable set of coversheet values carried with a fax. CoversheetGenerator builds a page
 * only when IsCoversheetSelected is true, and a new instance has it false.
 */
using System;

namespace Trace.Common.Transactions.Faxes
{
    [Serializable]
    public class FaxCoverSheet
    {
        public string FaxSender { get; set; }
        public string FaxDestination { get; set; }
        public string To { get; set; }
        public string ToLocation { get; set; }
        public string Subject { get; set; }
        public string Company { get; set; }
        public string Notes { get; set; }
        public bool IsCoversheetSelected { get; set; }

    }
}
