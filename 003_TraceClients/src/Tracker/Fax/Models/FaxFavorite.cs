/*
 * Saved fax destination favorite with its ID, user and team IDs, phone number, destination name
 * and server ID.
 */
namespace Trace.Clients.Tracker.Fax.Models
{
    public class FaxFavorite
    {
        public int FaxDestinationFavoriteID { get; set; }
        public string UserID { get; set; }
        public string TeamID { get; set; }
        public string PhoneNum { get; set; }
        public string DestName { get; set; }
        public int ServerID { get; set; }
    }
}
