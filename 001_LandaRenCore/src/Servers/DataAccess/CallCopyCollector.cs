/*
 * Carries one collector's connection settings, including the decrypted SQL password, from the
 * collector data access into Server.SetCallCopyConnectionString.
 */
namespace LandaRen.Core.Servers.DataAccess
{
    public class CallCopyCollector
    {
        public int CollectorID { get; set; }
        public string ServerName { get; set; }
        public string IPAddress { get; set; }
        public int SQLPort { get; set; }
        public string SQLInstance { get; set; }
        public string SQLUserID { get; set; }
        public string SQLPassword { get; set; }
        public string NonNatdIp { get; set; }
        public string ApiPort { get; set; }

        public string ApiServerPortString
        {
            // Null parts become empty, so "host" with "8080" gives "host:8080", and both null give
            // ":".
            get {return NonNatdIp + ":" + ApiPort;}
        }
    }
}
