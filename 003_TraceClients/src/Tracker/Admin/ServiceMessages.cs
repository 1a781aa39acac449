/*
 * Reads service messages from WeldeRioDb: one by its Guid, the default one, or the list of active
 * ones. Each method builds its own ServiceMessagesDataAccess from the Server given to the
 * constructor. The class keeps no other state, so its calls need no set order.
 */
using System;
using System.Collections.Generic;
using Trace.Clients.Tracker.Admin.Models;
using LandaRen.Core.Servers;
using Trace.Clients.Tracker.Admin.DataAccess;

namespace Trace.Clients.Tracker.Admin
{
    public class ServiceMessages
    {
        public ServiceMessages(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// Set only by the constructor. A null Server fails at the first call, not when the object
        /// is built.
        /// </summary>
        private Server CurrentServer { get; set; }

        /// <summary>
        /// Retrieves a service message
        /// </summary>
        public ServiceMessageItem Retrieve(Guid serviceMessageID)
        {
            ServiceMessagesDataAccess dataAccess = new ServiceMessagesDataAccess(CurrentServer.WeldeRioDb);
            return dataAccess.Retrieve(serviceMessageID);
        }

        /// <summary>
        /// Retrieves the default service message
        /// </summary>
        public ServiceMessageItem RetrieveDefault()
        {
            ServiceMessagesDataAccess dataAccess = new ServiceMessagesDataAccess(CurrentServer.WeldeRioDb);
            return dataAccess.RetrieveDefault();
        }

        /// <summary>
        /// Retrieves a list of all active service alerts
        /// </summary>
        public List<ServiceMessageItem> RetrieveActiveMessages()
        {
            ServiceMessagesDataAccess dataAccess = new ServiceMessagesDataAccess(CurrentServer.WeldeRioDb);
            return dataAccess.RetrieveActiveMessages();
        }
    }
}
