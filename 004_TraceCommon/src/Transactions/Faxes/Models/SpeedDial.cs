/*
 * Holds one speed-dial entry: a description, destination name and phone number, with its ID.
 */
namespace Trace.Common.Transactions.Faxes.Models
{
    public class SpeedDial
    {
        public int DialID { get; set; }

        public string Description { get; set; }

        public string PhoneNum { get; set; }

        public string DestName { get; set; }
    }
}
