/*
 * Routes each fax directory operation to a fresh PhysicianDataAccess, so Physicians keeps no
 * connection or result state between calls. The only shared state is the Server, and its AldavoDb
 * value is read again on every call.
 */
using System.Collections.Generic;
using Trace.Common.Physician.DataAccess;
using Trace.Common.Physician.Models;
using LandaRen.Core.Servers;

namespace Trace.Common.Physician
{
    /// <summary>
    /// Facade over the physician fax directory; each call opens its own data-access object against
    /// the server's AldavoDb connection string.
    /// </summary>
    public class Physicians
    {
        private readonly Server currentServer;
        /// <summary>
        /// A null server is not rejected here, and the failure surfaces on the first method call
        /// instead.
        /// </summary>
        public Physicians(Server server)
        {
            currentServer = server;
        }

        public List<FaxNameItem> GetFaxList()
        {
            PhysicianDataAccess physician = new PhysicianDataAccess(currentServer.AldavoDb);
            return physician.GetFaxList();
        }

        /// <summary>
        /// Passes a physician name, not an id, through to the insert procedure.
        /// </summary>
        public void SaveFaxNumber(string physician, string fax)
        {
            PhysicianDataAccess phys = new PhysicianDataAccess(currentServer.AldavoDb);
            phys.InsertPhysicianFax(physician, fax);
        }

        public void DeleteFaxNumber(int physicianId)
        {
            PhysicianDataAccess phys = new PhysicianDataAccess(currentServer.AldavoDb);
            phys.DeletePhysician(physicianId);
        }

        public void UpdateFaxNumber(int physicianId, string fax)
        {
            PhysicianDataAccess phys = new PhysicianDataAccess(currentServer.AldavoDb);
            phys.UpdateFaxNumber(physicianId, fax);
        }
    }
}
