/*
 * Internal pair of a person's full name and a group name.
 */
namespace Trace.Clients.Tracker.Users.Models
{
    class UserGroupDetail
    {
        public string FullName { get; set; }
        public string GroupName { get; set; }
    }
}
