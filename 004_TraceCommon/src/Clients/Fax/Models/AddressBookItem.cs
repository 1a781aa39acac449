/*
 * Pairs a dial ID with fax destination text for address-book lists.
 */
namespace Trace.Common.Clients.Fax.Models
{
    public class AddressBookItem
    {
        public int DialID { get; set; }
        public string FaxDestination { get; set; }
    }
}
