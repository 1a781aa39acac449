using System.Collections.ObjectModel;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Admin
{
    public class Admin
    {
        public Server CurrentServer { get; set; }

        public Admin(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// Resubmits a failed transfer queue entry back to the queue. Status set to "New".
        /// </summary>
        /// <param name="queueIDs"></param>
        public void Resubmit(Collection<int> queueIDs)
        {
            var dataAccess = new AdminDataAccess(CurrentServer.AldavoDb);
            foreach (var queueId in queueIDs)
            {
                dataAccess.ResubmitItem(queueId);
            }
        }
    }
}
