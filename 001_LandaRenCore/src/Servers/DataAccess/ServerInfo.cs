namespace LandaRen.Core.Servers.DataAccess
{
    /// <summary>
    /// We should no long use this external to the obejct... they should only get at the object!!!!
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// Null means no port is stored; Server then uses 1433.
        /// </summary>
        public int? SQLPort { get; set; }
        public string SQLInstance { get; set; }

        public int ServerID { get; set; }
        public string ServerName { get; set; }
        public string MachineName { get; set; }
        public string IPAddress { get; set; }
        public string FTPUserName { get; set; }
        public byte[] FTPPassword { get; set; }
        public string FTPMode { get; set; }
        public string SQLUserID { get; set; }
        public byte[] SQLPassword { get; set; }
        public string LocalTrackerVersion { get; set; }
        public string ReleasePoint { get; set; }
        /// <summary>
        /// An empty value means IPAddress is used for database connections.
        /// </summary>
        public string IPAddressDatabase { get; set; }
        public string IPAddressFtp { get; set; }
    }
}
