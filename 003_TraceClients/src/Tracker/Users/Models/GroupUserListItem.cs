/*
 * Holds one user's name, user ID, home team and team ID, and security group ID as plain settable
 * strings.
 */
namespace Trace.Clients.Tracker.Users.Models
{
    public class GroupUserListItem
    {
        public string FirstName { get; set; }
        public string HomeTeam { get; set; }
        public string HomeTeamID { get; set; }
        public string LastName { get; set; }
        public string UserID { get; set; }

        public string SecGroupID { get; set; }
    }    
}
