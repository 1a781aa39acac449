/*
 * Gives static access to the directories the service uses: fixed standard paths read once per
 * server, directories kept in database configuration, and app settings. TraceDirectory creates the
 * Server and the StandardPaths and DatabaseConfigPaths objects lazily on first access, and then
 * returns the same instances on every later call. StandardPaths loads its directories in its
 * constructor, so a database read happens the first time Standard is touched. SetTestMode can then
 * swap all four of its directories.
 */
using System.Configuration;
using System.Diagnostics;
using System.IO;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Common.Media.DataAccess;

namespace Trace.Common.Media
{
    public static class TraceDirectory
    {
        /// <summary>
        /// Standard and Config share this field, so whichever getter runs first creates the Server
        /// and the other one reuses it.
        /// </summary>
        static Server currentServer;
        static StandardPaths internalBaseStandardConfig;
        static readonly AppConfigPaths internalAppConfig = new AppConfigPaths();
        static DatabaseConfigPaths internalDatabaseConfig;

        public static AppConfigPaths App
        {
            get
            {
                return internalAppConfig;
            }
        }

        /// <summary>
        /// The first read builds StandardPaths and queries the database; every later read returns
        /// that same object, including any test-mode paths that were set on it.
        /// </summary>
        public static StandardPaths Standard
        {
            get
            {
                if (currentServer == null)
                {
                    currentServer = new Server();
                }
                if (internalBaseStandardConfig == null)
                {
                    internalBaseStandardConfig = new StandardPaths(currentServer);
                }
                return internalBaseStandardConfig;
            }
        }

        public static DatabaseConfigPaths Config
        {
            get
            {
                if (currentServer == null)
                {
                    currentServer = new Server();
                }
                if (internalDatabaseConfig == null)
                {
                    internalDatabaseConfig = new DatabaseConfigPaths(currentServer);
                }
                return internalDatabaseConfig;

            }
        }

        /// <summary>
        /// For example, a base of D:\Data and "Logs" give D:\Data\Logs. If the subdirectory is a
        /// rooted path, Path.Combine returns it unchanged and the base is ignored.
        /// </summary>
        public static DirectoryInfo AddSubDirectory(this DirectoryInfo basePath, string subdirectory)
        {
            return new DirectoryInfo(Path.Combine(basePath.FullName,subdirectory));
        }
    }

    /// <summary>
    /// Reads directory settings from the application config file. An absent key gives a null
    /// string, and passing null to the DirectoryInfo constructor throws ArgumentNullException.
    /// </summary>
    public class AppConfigPaths
    {
        private string GetDirectory(string setting)
        {
            return ConfigurationManager.AppSettings[setting];
        }

        private DirectoryInfo GetDirectoryInfo(string setting)
        {
            return new DirectoryInfo(ConfigurationManager.AppSettings[setting]);
        }
    }

    public class DatabaseConfigPaths
    {
        /// <summary>
        /// The field is static, so it is shared by every instance and holds the server passed to
        /// the most recently constructed one.
        /// </summary>
        static Server currentServer;
        ApplicationConfig databaseConfig;

        public DatabaseConfigPaths(Server internalServer)
        {
            // Debug.Assert is active only in debug builds; a release build accepts null here.
            Debug.Assert(internalServer != null);

            currentServer = internalServer;

            databaseConfig = new ApplicationConfig(currentServer);
        }

        public string GetDirectory(ApplicationConfigTypes application, string setting, string defaultPath)
        {
            // Wrapping the string in DirectoryInfo turns a relative default into a full path,
            // resolved against the current directory, before it is stored.
            return GetDirectory(application, setting, new DirectoryInfo(defaultPath));
        }

        public string GetDirectory(ApplicationConfigTypes application, string setting, DirectoryInfo defaultPath)
        {
            return databaseConfig.GetAndSetValue(application,setting,defaultPath.FullName);
        }

        public DirectoryInfo GetDirectoryInfo(ApplicationConfigTypes application, string setting, string defaultPath)
        {
            return GetDirectoryInfo(application, setting, new DirectoryInfo(defaultPath));
        }

        public DirectoryInfo GetDirectoryInfo(ApplicationConfigTypes application, string setting, DirectoryInfo defaultPath)
        {
            // The default is passed as a full path, and the returned string is wrapped without any
            // check that the directory exists.
            string directory = databaseConfig.GetAndSetValue(application,setting, defaultPath.FullName);
            return new DirectoryInfo(directory);
        }
    }

    public class StandardPaths
    {
        DirectoryInfo trackNoDirectory;
        DirectoryInfo archiveDirectory;
        DirectoryInfo serverLogDirectory;
        DirectoryInfo applicationSupportFilesDirectory;
        Server currentServer;

        public StandardPaths(Server internalServer)
        {
            currentServer = internalServer;
            Initialize();
        }

        /// <summary>
        /// Runs once, from the constructor. The fourth value from GetStandardPaths is discarded,
        /// and the support-files directory is fixed rather than read from the database.
        /// </summary>
        void Initialize()
        {
            var traceDirectoryDataAccess = new TraceDirectoryDataAccess(currentServer.AldavoDb);
            (var trackNo, var archive, var serverLog, _) = traceDirectoryDataAccess.GetStandardPaths(currentServer.ServerID);

            trackNoDirectory = new DirectoryInfo(trackNo);
            archiveDirectory = new DirectoryInfo(archive);
            serverLogDirectory = new DirectoryInfo(serverLog);
            applicationSupportFilesDirectory = new DirectoryInfo(@"D:\TraceApplicationSupportFiles\");
        }

        /// <summary>
        /// Replaces all four directories at once, and later reads of the properties return the
        /// values given here. A null argument is stored as given.
        /// </summary>
        public void SetTestMode(DirectoryInfo transactions, DirectoryInfo archive, DirectoryInfo systemLog, DirectoryInfo appSupportDir)
        {
            trackNoDirectory = transactions;
            archiveDirectory = archive;
            serverLogDirectory = systemLog;
            applicationSupportFilesDirectory = appSupportDir;
        }

        public DirectoryInfo Transactions
        {
            get
            {
                return trackNoDirectory;
            }
        }

        public DirectoryInfo Archives
        {
            get
            {
                return archiveDirectory;
            }
        }

        public DirectoryInfo Logs
        {
            get
            {
                return serverLogDirectory;
            }
        }

        public DirectoryInfo AppSupportFiles
        {
            get
            {
                return applicationSupportFilesDirectory;
            }
        }
    }
}
