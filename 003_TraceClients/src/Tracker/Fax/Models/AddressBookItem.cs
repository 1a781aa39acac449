/*
 * Address book item holding a dial ID and a fax destination.
 */
namespace Trace.Clients.Tracker.Fax.Models
{
    public class AddressBookItem
    {
        public int DialID { get; set; }
        public string FaxDestination { get; set; }
    }
}
