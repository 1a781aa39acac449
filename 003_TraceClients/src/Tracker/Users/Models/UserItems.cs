using System;

namespace Trace.Clients.Tracker.Users.Models
{
    /// <summary>
    /// A preference a Tracker user keeps; stored under its name.
    /// </summary>
    public enum TrackerUserPreference
    {
    }

    /// <summary>
    /// An active Tracker user in a user list.
    /// </summary>
    public class TrackerUserItem
    {
    }

    /// <summary>
    /// A user row of the hospital user list.
    /// </summary>
    public class UserListItem
    {
    }

    public class SecurityGroupItem
    {
        public string SecGroupID { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsShownInList { get; set; }
        public bool IsShowInAssign { get; set; }
        public bool IsShownInResults { get; set; }
    }

    /// <summary>
    /// A fax or e-mail contact kept for a user or a team.
    /// </summary>
    public class UserTeamContactData
    {
        public Guid UserTeamContactID { get; set; }
        public string UserID { get; set; }
        public string TeamID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public int ContactType { get; set; }
    }
}
