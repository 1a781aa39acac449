/*
 * Holds a tracking number plus the selected HL7 and non-HL7 ids as strings.
 */
namespace Trace.Integration.Lib.Api.Models
{
    public class TransactionIndexInformation
    {
        public int TrackingNumber { get; set; }
        public string SelectedHl7Id { get; set; }
        public string SelectedNonHl7Id { get; set; }
    }
}
