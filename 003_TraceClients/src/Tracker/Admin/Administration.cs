using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Trace.Clients.Tracker.Admin.Models;
using LandaRen.Core.Servers;
using Trace.Clients.Tracker.Admin.DataAccess;

namespace Trace.Clients.Tracker.Admin
{
    /// <summary>
    /// Facade over AdministrationDataAccess for remote IDs, speed dials, insurance carriers,
    /// blacklists and sessions. Every call uses AldavoDb except SetupOldUserSession, which goes to
    /// WeldeRioDb.
    /// </summary>
    public class Administration
    {
        public Administration(Server curServer)
        {
            this.CurrentServer = curServer;
        }

        private Server CurrentServer { get; set; }


        /// <summary>
        /// Retrieves the list of all remote Ids
        /// </summary>
        /// <returns></returns>
        public List<RemoteIdItem> GetRemoteIDs()
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetRemoteIDs();
        }

        public RemoteIdItem GetRemoteID(string remoteId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetRemoteId(remoteId);
        }

        /// <summary>
        /// Retrieves any Remote IDs from the transactions table that are not in the remote Id lookup table
        /// </summary>
        /// <returns></returns>
        public DataTable GetRemoteIDUnassigned()
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetRemoteIdUnassigned();
        }

        public void AddRemoteID(string remoteId, string description)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.AddRemoteId(remoteId, description);
        }

        public void UpdateRemoteID(string oldRemoteId, string remoteId, string oldDescription, string description)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.UpdateRemoteId(oldRemoteId, remoteId, oldDescription, description);
        }

        public void UpdateRemoteIDDescription(string remoteId, string description)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.UpdateRemoteIdDescription(remoteId, description);
        }

        /// <summary>
        /// Removes the RemoteId from the system; set UnAssigned to any transactions this ID had
        /// </summary>
        /// <param name="remoteId"></param>
        public void DeleteRemoteID(string remoteId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.DeleteRemoteId(remoteId);
        }


        /// <summary>
        /// Retrieves a list of all the SpeedDials in the system
        /// </summary>
        public List<SpeedDialMasterItem> RetrieveSpeedDialMaster()
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.RetrieveSpeedDialMaster();
        }

        public SpeedDialMasterItem RetrieveSpeedDialMaster(int dialId)
        {
            // Loads the whole speed dial list and filters it in memory. Returns null when no entry
            // has the dial ID, and SingleOrDefault throws InvalidOperationException if two entries
            // share it.
            return RetrieveSpeedDialMaster().SingleOrDefault(item => item.DialID == dialId);
        }

        /// <summary>
        /// Retrieves all of the SpeedDial Items associated with a SpeedDial
        /// </summary>
        public List<SpeedDialItem> RetrieveSpeedDialItems(int speedDialId, string hospitalId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.RetrieveSpeedDialItems(speedDialId, hospitalId);
        }

        /// <summary>
        /// Removes a SpeedDial from the system
        /// </summary>
        public void DeleteSpeedDialMaster(int dialId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.DeleteSpeedDialMaster(dialId);
        }

        /// <summary>
        /// Removes a SpeedDialItem from the system
        /// </summary>
        public void DeleteSpeedDialItem(int uniqueKey)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.DeleteSpeedDialItem(uniqueKey);
        }

        /// <summary>
        /// Takes both the current and the updated dial ID, so an update can renumber a dial as well
        /// as rename it.
        /// </summary>
        public void UpdateSpeedMaster(int currentDialId, int updatedDialId, string updatedDescription)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.UpdateSpeedMaster(currentDialId, updatedDialId, updatedDescription);
        }

        public void AddSpeedMaster(int dialId, string description)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.AddSpeedMaster(dialId, description);
        }

        public void AddSpeedItem(int dialId, string fax, string description, string hospitalId, string userId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            // The current server's ServerID is passed along with the item. The legacy and update
            // variants below do the same.
            dataAccess.AddSpeedItem(dialId, fax, description, hospitalId, userId, CurrentServer.ServerID);
        }

        /// <summary>
        /// Legacy variant that takes no hospital ID, unlike AddSpeedItem.
        /// </summary>
        public void AddSpeedItemLegacy(int dialId, string fax, string description, string userId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.AddSpeedItemLegacy(dialId, fax, description, userId, CurrentServer.ServerID);
        }

        public void UpdateSpeedItem(int uniqueKey, string fax, string description, string userId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.UpdateSpeedItem(uniqueKey, fax, description, userId, CurrentServer.ServerID);
        }

        /// <summary>
        /// Retrieves all of the Patient Insurance Carriers that we have
        /// </summary>
        public List<PatientInsuranceItem> GetInsuranceList()
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetInsuranceList();
        }

        /// <summary>
        /// Deletes the specified value
        /// </summary>
        public void DeleteInsuranceValue(int valueId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.DeleteInsuranceValue(valueId);
        }

        public int AddInsuranceProviders(string[] providers, bool addToAll, string hospitals, string departments, string teams)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.AddInsuranceProviders(providers, addToAll, hospitals, departments, teams);
        }

        /// <summary>
        /// When we authenticate a user during the Legacy launch, we create a new session Id.  Legacy has
        /// no notion of sessions, meaning that the Tracker session won't be setup correctly.  Calling this method
        /// repopulates the session table so that all other components will continue to work
        /// </summary>
        /// <param name="userId">ID of the user to setup session for</param>
        /// <returns>The sessionID written to the Tracker Session table - can be passed around as a cookie somewhere</returns>
        public Guid SetupOldUserSession(string userId)
        {
            // The ID is generated before the write, so the caller gets the exact value stored.
            // Each call creates a new session ID, and if the write throws, none is returned.
            Guid sessionId = Guid.NewGuid();
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.WeldeRioDb);
            dataAccess.SetupOldUserSession(userId, sessionId);
            return sessionId;
        }

        /// <summary>
        /// Determines whether the email address exists within the system
        /// </summary>
        /// <returns>True if the domain name of the specified email address matches any of the domains specified in the Blacklist Trusted Domains</returns>
        public bool IsEmailAddressApproved(string emailAddress)
        {
            // Null or empty input is never approved, and no query is made.
            if (string.IsNullOrEmpty(emailAddress))
            {
                return false;
            }

            // Trusted domains are stored as blacklist entries of type TrustedDomain, with the
            // domain text held in FaxNumber.
            List<BlackListItem> domainWhitelist = GetBlacklistItemsByType(BlacklistType.TrustedDomain);
            // Only the text after the last '@' counts as the domain. With no '@', idx is -1, so
            // Substring(0) compares the whole input as the domain.
            int idx = emailAddress.LastIndexOf('@');
            string domainName = emailAddress.Substring(idx + 1);
            foreach (BlackListItem item in domainWhitelist)
            {
                // Stored domains are trimmed, and both sides are lowercased, so the match ignores
                // case. The input domain itself is not trimmed. The first match returns, so
                // duplicate entries make no difference.
                string approvedDom = item.FaxNumber.Trim().ToLower();
                if (domainName.ToLower() == approvedDom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Static, so callers can check without an Administration instance. The server is passed in
        /// rather than taken from CurrentServer.
        /// </summary>
        public static bool IsImageAgentComplete(int trackingNumber, Server server)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(server.AldavoDb);
            return dataAccess.IsImageAgentComplete(trackingNumber);
        }

        /// <summary>
        /// Retrieves the information for any DNISs that are setup to our system
        /// </summary>
        /// <returns></returns>
        public List<DnisItem> GetDnisTeams()
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetDnisTeams();
        }

        /// <summary>
        /// Never returns null: a null result from the data access layer becomes an empty DataTable.
        /// </summary>
        public DataTable RunQuery(string userId, string query, bool isOutputDataTable)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            DataTable dt = dataAccess.RunQuery(query);
            if (dt != null)
            {
                return dt;
            }
            else
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Retrieves blacklisted fax numbers by blacklist type
        /// </summary>
        /// <param name="blacklistType"></param>
        /// <returns></returns>
        public List<BlackListItem> GetBlacklistItemsByType(BlacklistType blacklistType)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetBlacklistItemsByType(blacklistType);
        }

        /// <summary>
        /// Determines whether a fax number is a blacklisted number
        /// </summary>
        /// <param name="faxNumber">string</param>
        /// <returns></returns>
        public bool IsNumberBlacklisted(string faxNumber)
        {
            // format fax number
            string numericFax = LandaRen.Core.Utilities.Change.ToNumeric(faxNumber);

            // The lookup uses the ToNumeric form of the input, so entries must be stored in that
            // form to be found.
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            List<BlackListItem> blackListItems = dataAccess.GetBlacklistItemsByFaxNumber(numericFax);
            // Only entries of type NumberFax count. The same number listed under another type does
            // not make it blacklisted.
            return blackListItems.Any(item => item.BlacklistTypeID == (int)BlacklistType.NumberFax);
        }

        public string GetDestinationNamesForNumberCommaFormatted(string faxNumber, string hospitalId)
        {
            // Joins destination names with ", ". For example, matches A, B and C give "A, B, C",
            // and no matches give an empty string. faxNumber is passed as given, unlike
            // IsNumberBlacklisted, which converts it with ToNumeric first.
            StringBuilder destinationNames = new StringBuilder();
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);

            foreach (var speedDialItem in dataAccess.RetrieveSpeedDialItemsForNumber(faxNumber, hospitalId))
            {
                if (destinationNames.Length == 0)
                {
                    destinationNames.Append(speedDialItem.DestName);
                }
                else
                {
                    destinationNames.Append(string.Format(", {0}", speedDialItem.DestName));
                }
            }

            return destinationNames.ToString();
        }

        /// <summary>
        /// Adds a fax number to the blacklist
        /// </summary>
        /// <param name="faxNumber">string</param>
        /// <param name="blacklistType">BlacklistType</param>
        public void AddBlacklistEntry(string faxNumber, BlacklistType blacklistType, string userId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.AddBlacklistEntry(faxNumber, blacklistType, userId);
        }

        /// <summary>
        /// Removes a fax number from the blacklist
        /// </summary>
        /// <param name="faxNumber">string</param>
        /// <param name="blacklistType">BlacklistType</param>
        public void DeleteBlacklistEntry(string faxNumber, BlacklistType blacklistType)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(CurrentServer.AldavoDb);
            dataAccess.DeleteBlacklistEntry(faxNumber, blacklistType);
        }
    }
}
