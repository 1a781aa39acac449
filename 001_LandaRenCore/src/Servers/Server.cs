using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Microsoft.Win32;
using LandaRen.Core.Servers.DataAccess;
using LandaRen.Core.Utilities;


namespace LandaRen.Core.Servers
{
    /// <summary>
    /// Holds the identity and connection strings of one recording server; every constructor path
    /// ends in GetServerInfo, so a constructed instance always has its connection details loaded or
    /// the constructor has thrown.
    /// </summary>
    [Serializable]
    public class Server
	{
        /// <summary>
        /// The mode of every Server built afterwards with the registry constructor. The second
        /// constructor takes its own mode and leaves this one as it is.
        /// </summary>
        public static bool IsAdminMode { get; set; }

        #region Constants

        private const string INITIAL_CATALOG = "Recorder";

	    #endregion

        #region Data Members

        private string initialConnectionStringValue;
        private string ipAddressDatabaseValue = "";
        private string ipAddressFtpValue = "";
        private string loggingConnectionString;
        private string serverConnectionString = "";
        private string weldeRioConnectionString;
        private string aldavoConnectionString;
        private bool isAdminModeValue = IsAdminMode;

	    #endregion

		#region Constructors

        public Server()
        {
            // Makes Dapper send string parameters as varchar instead of nvarchar; this is a
            // process-wide mapping, so registering it again on each construction only repeats the
            // same setting.
            SqlMapper.AddTypeMap(typeof (string), DbType.AnsiString);
            // The registry default only applies when the value is missing; if the key itself is
            // missing, GetValue returns null and Convert.ToInt32 turns that into 0, not 9999.
            object result = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\RENSAVAN\Trace", "ServerId", "9999");
            ServerID = Convert.ToInt32(result);

            // A missing key gives null here, and Convert.ToString(null) gives an empty string,
            // which GetServerInfo then passes on as the initial connection string.
            result = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\RENSAVAN\Trace", "WeldeRio", "");
            initialConnectionStringValue = Convert.ToString(result);

            // build a server object
            GetServerInfo();
        }

        /// <summary>
        /// Keeps isAdminMode for this server before loading, because GetServerInfo reads it to pick
        /// which connection string is kept.
        /// </summary>
        public Server(int serverId, string connectionString, bool isAdminMode = false)
        {
            SqlMapper.AddTypeMap(typeof (string), DbType.AnsiString);
            isAdminModeValue = isAdminMode;
            Initialize(serverId, connectionString);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// String uses to query call copy server.
        /// </summary>
        public string CallCopyConnectionString { get; private set; } = "";

        /// <summary>
        /// CollectorId from the WeldeRio DB.
        /// </summary>
        public int CallCopyServerID { get; private set; } = -1;

        public string AppPerformanceDb
        {
            get { return BuildServerConnectionString("AppPerformance"); }
        }

        public string IPAddress { get; private set; } = "";

        /// <summary>
        /// This is the IP Address for the database server.  If you need to interact with SQL, this is
        /// the name you should use - IF it is not empty - otherwise use the IPAddress
        /// </summary>
        public string IPAddressDatabase
        {
            get
            {
                // Falls back to IPAddress when no separate database address is stored for the
                // server.
                return !string.IsNullOrEmpty(ipAddressDatabaseValue) ? ipAddressDatabaseValue : IPAddress;
            }
        }

        /// <summary>
        /// This is the IP Address for the Ftp server.  If you need to get to the Ftp server, this is
        /// the name you should use - IF it is not empty - otherwise use the IPAddress
        /// </summary>
        public string IPAddressFtp
        {
            get { return !string.IsNullOrEmpty(ipAddressFtpValue) ? ipAddressFtpValue : IPAddress; }
        }

		[Obsolete("We no longer use XMS but may repurpose the field later")]
		public string IPAddressXms
		{
			get { return IPAddress;}
		}

        public string InitialConnectionString
        {
            get { return initialConnectionStringValue; }
        }

        public bool IsHl7Supported { get; private set; }

        public string LocalTrackerVersion { get; private set; } = "";

        public string LoggingDb
        {
            get
            {
                // Cached after first use; the other catalogs are rebuilt on every read because
                // they are not cached.
                if (string.IsNullOrEmpty(loggingConnectionString))
                {
                    loggingConnectionString = BuildServerConnectionString("Logging");
                }
                return loggingConnectionString;
            }
        }

        public string MachineName { get; private set; } = "";

        public string ReleasePoint { get; private set; } = "";

        public double ReleasePointVal
        {
            // Returns the release point as a number for comparisons, for example "11.4" becomes
            // 11.4.
            get { return Change.ToDouble(ReleasePoint); }
        }
        /// <summary>
        /// Read only Property on SERVER object ONLY.
        /// power users only with read only DB permissions and should not be used to identify server support, only server release version.
        /// Release label is a descriptive in future reports and should not be used to identify server versions.
        /// </summary>
        public string ReleaseLabel { get; private set; } = "";

        public string ReportingDB
        {
            get { return BuildServerConnectionString("reporting"); }
        }

        public int ServerID { get; private set; } = -1;

        public string ServerName { get; private set; } = "";

        public string TraceImageDataDb
        {
            get { return BuildServerConnectionString("TraceImageData"); }
        }

        public string WeldeRioDb
        {
            get
            {
                if (string.IsNullOrEmpty(weldeRioConnectionString))
                {
                    weldeRioConnectionString = BuildServerConnectionString("welderio");
                }
                return weldeRioConnectionString;
            }
        }

        public string AldavoDb
        {
            get
            {
                if (string.IsNullOrEmpty(aldavoConnectionString))
                {
                    aldavoConnectionString = BuildServerConnectionString("aldavo");
                }
                return aldavoConnectionString;
            }
        }

		#endregion

		#region Public Methods

        /// <summary>
        /// This is a special connection string that is used to log when moving between pages to login.aspx
        /// </summary>
        /// <returns></returns>
        public static string BuildStartupLoggingConnection()
        {
            // Static and independent of any Server instance, so it can run before a server has
            // been chosen; it reuses the WeldeRio registry connection string and only swaps the
            // catalog.
            var weldeRioConnectionString = Convert.ToString(Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\RENSAVAN\Trace", "WeldeRio", ""));


            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                ConnectionString = weldeRioConnectionString,
                InitialCatalog = "logging",
                ConnectTimeout = 180,
                MaxPoolSize = 50,
            };
            return connectionStringBuilder.ConnectionString;

        }

        /// <summary>
        /// This is a helper function to return a list of AvailableServerInfo objects
        /// You would use this function to return special lists of servers - NOT using the 
        /// Server object to do this.  Currently this is used in the login page to provide
        /// that "misc" server to report on enhanced storage files or other specialized server
        /// needs.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="forServerSelection"></param>
        /// <returns></returns>
        public static List<AvailableServerInfo> GetAvailableServersList(string connectionString, bool forServerSelection = false)
        {
            var sda = new ServerDataAccess(connectionString);
            return sda.GetAvailableServers(forServerSelection);
        }

        /// <summary>
        /// This is a helper function to return a list of AvailableServerInfo objects
        /// You would use this function to return special lists of servers - NOT using the 
        /// Server object to do this.  Currently this is used in the login page to provide
        /// that "misc" server to report on enhanced storage files or other specialized server
        /// needs.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="releasePoints">"11.3", "11.4"</param>
        /// <returns></returns>
        public static List<AvailableServerInfo> GetAvailableServersList(string connectionString, string[] releasePoints)
        {
            // Copies the array into a list and back before passing it on; a null array throws
            // here.
            var servers = new List<string>(releasePoints);

            var sda = new ServerDataAccess(connectionString);
            return sda.GetAvailableServers(servers.ToArray());
        }

        /// <summary>
        /// This is a helper function to return a list of AvailableServerInfo objects
        /// You would use this function to return special lists of servers - NOT using the 
        /// Server object to do this.  Currently this is used in the login page to provide
        /// that "misc" server to report on enhanced storage files or other specialized server
        /// needs.  This function is specifically for VTconsole to use and should not be used to create
        /// a Server Object and in retrospect shouldn't even be a STATIC method, really a holdover from
        /// the porting of VTC from server object to singleTon method.
        ///</summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<AvailableServerInfo> GetAvailableServersListWithState(string connectionString)
        {
            var sda = new ServerDataAccess(connectionString);
            return sda.GetAvailableServersWithState();
        }

        /// <summary>
        /// Returns the default server based off of the local registry - if the kiosk is installed.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static Server GetDefaultServer(string connectionString)
        {
            // The connection string argument is ignored; the server comes from the local registry
            // values.
            SqlMapper.AddTypeMap(typeof (string), DbType.AnsiString);
            // build a server object - local machine only
            return new Server();
        }

        /// <summary>
        /// Returns a collection of servers the user has access to.
        /// </summary>
        /// <param name="userId">UserId from WeldeRio.db.aspnet.Users</param>
        /// <param name="connectionString">SQL Connection string</param>
        /// <returns></returns>
        public static Collection<Server> GetUserAccessibleServers(string userId, string connectionString)
        {
            var sda = new ServerDataAccess(connectionString);
            var serverIDs = sda.GetUserAccessibleServers(userId);
            var myServers = new List<Server>(serverIDs.Count);
            // Builds one full Server per accessible id, and each constructor runs its own database
            // lookups, so the cost grows with the number of servers.
            serverIDs.ForEach(server => myServers.Add(new Server(server.ServerID, connectionString)));

            return new Collection<Server>(myServers);
        }

        /// <summary>
        /// This is to clear the string if the collector is disabled.
        /// </summary>
        public void ClearCallCopyConnectionString()
        {
            this.CallCopyConnectionString = string.Empty;
        }

        public void CopyPasswords(string connectionString, int destinationServerId)
        {
            // Passwords are copied as raw bytes, so they stay in their stored form and are never
            // decrypted in this process.
            var sda = new ServerDataAccess(WeldeRioDb);
            byte[] ftpPassword, sqlPassword;

            // Nothing is written when the source server's passwords cannot be read.
            if (sda.GetPasswordBytes(ServerID, out ftpPassword, out sqlPassword))
            {
                var copyPW = new ServerDataAccess(connectionString);
                copyPW.SetServerInfoPasswords(destinationServerId, ftpPassword, sqlPassword);
            }
        }


        /// <summary>
        /// This is a helper function to return a list of AvailableServerInfo objects
        /// You would use this function to return special lists of servers - NOT using the 
        /// Server object to do this.  Currently this is used in the login page to provide
        /// that "misc" server to report on enhanced storage files or other specialized server
        /// needs.
        /// </summary>
        /// <param name="releasePoints">"11.3", "11.4"</param>
        /// <returns></returns>
        public List<AvailableServerInfo> GetAvailableServersList(string[] releasePoints)
        {
            var servers = new List<string>(releasePoints);
            var sda = new ServerDataAccess(WeldeRioDb);
            return sda.GetAvailableServers(servers.ToArray());
        }

        /// <summary>
        /// This is a helper function to return a list of AvailableServerInfo objects
        /// You would use this function to return special lists of servers - NOT using the 
        /// Server object to do this.  Currently this is used in the login page to provide
        /// that "misc" server to report on enhanced storage files or other specialized server
        /// needs.
        /// </summary>
        /// <returns></returns>
        public List<AvailableServerInfo> GetAvailableServersList()
        {
            var sda = new ServerDataAccess(WeldeRioDb);
            return sda.GetAvailableServers(false);
        }

        /// <summary>
        /// Returns a valid sql connection string
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="initialCatalog"></param>
        /// <param name="sqlUserName"></param>
        /// <param name="sqlPassword"></param>
        /// <param name="sqlPort"></param>
        /// <param name="sqlInstance"></param>
        /// <param name="connectionTimeout"></param>
        /// <returns></returns>
        public string GetSQLConnectionString(string ipAddress, string initialCatalog, string sqlUserName, string sqlPassword, int? sqlPort, string sqlInstance, int? connectionTimeout)
        {
            var tempIPAddress = ipAddress;
            if (sqlPort.HasValue && sqlPort.Value != 0 && sqlPort.Value != 1433)
            {
                tempIPAddress = string.Format("{0},{1}", ipAddress, sqlPort);
            }

            if (!string.IsNullOrEmpty(sqlInstance))
            {
                tempIPAddress = tempIPAddress + "\\" + sqlInstance;
            }

            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = tempIPAddress,
                UserID = sqlUserName,
                Password = sqlPassword,
                InitialCatalog = initialCatalog,
                ConnectTimeout = connectionTimeout ?? 120,
                MaxPoolSize = 100
            };

            return connectionStringBuilder.ConnectionString;
        }

        public void SetCallCopyConnectionString(CallCopyCollector collector, int connectionTimeout)
        {
            CallCopyConnectionString = GetSQLConnectionString(collector.IPAddress, INITIAL_CATALOG,
                                                              collector.SQLUserID, collector.SQLPassword,
                                                              collector.SQLPort, collector.SQLInstance,
                                                              connectionTimeout);
            // Set after the connection string, so both describe the same collector.
            CallCopyServerID = collector.CollectorID;
        }

        #endregion

		#region Private Methods

        /// <summary>
        /// Keeps the server, credentials and other settings of serverConnectionString and only
        /// changes the catalog, timeout and pool size.
        /// </summary>
        private string BuildServerConnectionString(string initialDatabase)
        {
            // using the local machine values to create a converted connection string - to the aspDB
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                //CONNECTION STRING CREATED IN GETSERVERINFO()
                ConnectionString = serverConnectionString,
                InitialCatalog = initialDatabase,
                ConnectTimeout = 180,
                MaxPoolSize = 100,
            };
            return connectionStringBuilder.ConnectionString;
        }

        private void GetCredentials(CredentialTypeEnum credentialTypeEnum, string connectionString, int serverId, out string username, out string password)
        {
            var sda = new ServerDataAccess(connectionString);
            sda.GetServerCredentials(serverId, credentialTypeEnum, out username, out password);

            // Null credentials become empty strings; an empty user name makes GetServerInfo throw.
            if (username == null) username = string.Empty;
            if (password == null) password = string.Empty;
        }

        /// <summary>
        /// Loads the server row, builds the connection string for it, then reads the HL7 and
        /// release label values from its aldavo database.
        /// </summary>
        private void GetServerInfo()
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder();

            var sda = new ServerDataAccess(initialConnectionStringValue);
            var serverInfos = sda.GetServerInfo(ServerID);
            // A ServerID with no matching row stops construction here.
            if (!serverInfos.Any())
            {
                throw new InvalidOperationException("No server found.");
            }

            var serverInfo = serverInfos.First();
            ReleasePoint = serverInfo.ReleasePoint;
            IPAddress = serverInfo.IPAddress;
            ServerName = serverInfo.ServerName;
            MachineName = serverInfo.MachineName;
            LocalTrackerVersion = serverInfo.LocalTrackerVersion;

            // capture/cache what we need for future connections
            ipAddressDatabaseValue = serverInfo.IPAddressDatabase;
            ipAddressFtpValue = serverInfo.IPAddressFtp;

            // build the connection string for future use
            var dataSource = IPAddressDatabase;
            // A missing port, 0 or the default 1433 is left out of the data source, as
            // GetSQLConnectionString does.
            var sqlPort = serverInfo.SQLPort ?? 1433;
            if (sqlPort != 0 && sqlPort != 1433)
            {
                dataSource = string.Format("{0},{1}", IPAddressDatabase, sqlPort);
            }
            if (!string.IsNullOrEmpty(serverInfo.SQLInstance))
            {
                dataSource = dataSource + "\\" + serverInfo.SQLInstance;
            }

            // Credentials are only looked up when there is an address to connect to; with no
            // address the user id stays empty and the next step throws.
            if (!string.IsNullOrEmpty(dataSource))
            {
                string user;
                string pass;
                // Looks the credentials up through the initial connection, since the server's own
                // connection string does not exist yet.
                GetCredentials(CredentialTypeEnum.DataRW, InitialConnectionString, ServerID, out user, out pass);

                connectionStringBuilder.DataSource = dataSource;
                connectionStringBuilder.InitialCatalog = "WeldeRio";
                connectionStringBuilder.UserID = user;
                connectionStringBuilder.Password = pass;
            }

            string tmpServerConnectionString;
            // A server without a stored read-write user cannot be used, so construction fails
            // instead of producing a connection string without credentials.
            if (!String.IsNullOrEmpty(connectionStringBuilder.UserID))
            {
                tmpServerConnectionString = connectionStringBuilder.ToString();
            }
            else
            {
                throw new InvalidOperationException("Cannot build connection string for ServerId: " + ServerID);
            }

            //  Current User is Admin, server connections shoud be built from their individual username.  For NonAdmins, the CM Guest/NA/80 is sufficient, but not for AdminMode
            serverConnectionString = isAdminModeValue ? tmpServerConnectionString : initialConnectionStringValue;

            // AldavoDb caches its string on first read, so it keeps the catalog built from this
            // connection string.
            var sdaAldavo = new ServerDataAccess(AldavoDb);
            IsHl7Supported = sdaAldavo.GetHl7Status();
            ReleaseLabel = sdaAldavo.GetReleaseLabel();
        }

        private void Initialize(int serverId, string connectionString)
        {
            ServerID = serverId;
            initialConnectionStringValue = connectionString;

            GetServerInfo();
        }

        #endregion
    }
}
