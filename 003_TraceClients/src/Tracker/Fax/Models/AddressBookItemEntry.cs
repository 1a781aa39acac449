/*
 * Address book entry holding a fax number and its fax destination.
 */
namespace Trace.Clients.Tracker.Fax.Models
{
    public class AddressBookItemEntry
    {
        public string FaxNumber { get; set; }
        public string FaxDestination { get; set; }
    }
}
