/*
 * An address-book entry given as a fax number and destination, without an ID.
 */
namespace Trace.Common.Clients.Fax.Models
{   
    public class AddressBookItemEntry
    {
        public string FaxNumber { get; set; }
        public string FaxDestination { get; set; }
    }
}
