/*
 * Holds one fax's details. TrackingNumber is an int, and every other field is a string.
 */
namespace Trace.Common.Transactions.Faxes
{
    public class IndividualFaxDetails
    {
        public int TrackingNumber { get; set; }
        public string TranTeam { get; set; }
        public string DtmfString { get; set; }
        public string OpCode { get; set; }
        public string TranType { get; set; }
        public string Status { get; set; }
        public string Complete { get; set; }
        public string PhoneNumber { get; set; }
        public string DestName { get; set; }
    }
}
