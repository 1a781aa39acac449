using Trace.Clients.Tracker.Fax.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Clients.Tracker.Fax
{
    /// <summary>
    /// Looks up the fax settings for one DNIS in the AldavoDb database.
    /// </summary>
    public class DnisFaxSettings
    {
        protected Server CurrentServer { get; set; }

        public DnisFaxSettings(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// Returns null for a blank DNIS or when no row matches.
        /// </summary>
        public DnisFaxSetting GetDnisFaxSetting(string dnis)
        {
            var dataAccess = new FaxDataAccess(CurrentServer.AldavoDb);

            return dataAccess.GetDnisFaxSettingWithLineSettings(dnis);
        }
    }
}
