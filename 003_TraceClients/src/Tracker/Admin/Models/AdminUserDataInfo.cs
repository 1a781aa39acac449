/*
 * Plain holder for one user's first and last name, ID, home team and active flag.
 */
namespace Trace.Clients.Tracker.Admin.Models
{
    public class AdminUserDataInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserID { get; set; }
        public string HomeTeam { get; set; }
        /// <summary>
        /// Active is held as a string, not a bool.
        /// </summary>
        public string Active { get; set; }
    }
}
