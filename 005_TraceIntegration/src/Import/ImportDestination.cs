/*
 * Data holder pairing a destination type with its target string and a fax cover sheet.
 */
using Trace.Common.Transactions.Faxes;

namespace Trace.Integration.Import
{
    public class ImportDestination
    {
        public ImportDestinationTypes DestinationType { get; set; }

        public string Destination { get; set; }

        public FaxCoverSheet Coversheet { get; set; }
    }
}
