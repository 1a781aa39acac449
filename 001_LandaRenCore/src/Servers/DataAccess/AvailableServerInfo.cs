/*
 * Holds one server's name, ID, release point, release label and State text as plain settable
 * properties.
 */
namespace LandaRen.Core.Servers.DataAccess
{
    public class AvailableServerInfo
    {
        public string ServerName {get; set;}

        public int ServerID {get; set;}

        public string ReleasePoint {get; set;}

        public string ReleaseLabel { get; set; }

        public string State { get; set; }
    }
}
