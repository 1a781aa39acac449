using System.Collections.Generic;
using System.Linq;
using LandaRen.Core.Servers;
using Trace.Clients.Tracker.Admin.DataAccess;
using Trace.Clients.Tracker.Admin.Models;

namespace Trace.Clients.Tracker.Admin
{
    /// <summary>
    /// Thin wrapper over AdminUserDataAccess. Each call builds a fresh data access object against
    /// either AldavoDb or WeldeRioDb, and choosing that database is the only logic here.
    /// </summary>
    public class AdminUser
    {
        private Server CurrentServer { get; set; }

        public AdminUser(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// Adds a user preference to the database that indicates that a given user wishes to be notified of events
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="eventType"></param>
        /// <param name="action"></param>
        public void AddUserNotificationPreference(string userID, string eventType, string action)
        {
            // Notification preferences are written to AldavoDb. Keep this,
            // DeleteUserNotificationPreference and GetUserNotificationPreferences on the same
            // database.
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.AldavoDb);
            dataAccess.AddUserNotificationPreference(userID, eventType, action);
        }

        /// <summary>
        /// Deletes a user preference from the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="eventType"></param>
        /// <param name="action"></param>
        public void DeleteUserNotificationPreference(string userId, string eventType, string action)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.AldavoDb);
            dataAccess.DeleteUserNotificationPreference(userId, eventType, action);
        }

        /// <summary>
        /// Sets the 'IsTraceActive' flag
        /// </summary>
        /// <param name="userId">the userId of the user to set the flag for</param>
        /// <param name="statusFlag">the value of IsTraceActive</param>
        public void SetTraceStatus(string userId, string statusFlag)
        {
            // The Trace flag goes to AldavoDb, while SetTrackerStatus below uses WeldeRioDb.
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.AldavoDb);
            dataAccess.SetTraceStatus(userId, statusFlag);
        }

        /// <summary>
        /// Sets the 'IsTrackerActive' flag
        /// </summary>
        /// <param name="userId">the userId of the user to set the flag for</param>
        /// <param name="statusFlag">the value of IsTrackerActive</param>
        public void SetTrackerStatus(string userId, string statusFlag)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            dataAccess.SetTrackerStatus(userId, statusFlag);
        }

        /// <summary>
        /// Sets the UserRegistry Table windowsAccount column
        /// </summary>
        /// <param name="userId">User ID column</param>
        /// <param name="windowsAccount">Windows Login Account value</param>
        /// <returns>True/false of successful db execution</returns>
        public bool SetWindowsLoginAccount(string userId, string windowsAccount)
        {
            // Returns whatever the data access layer reports. Nothing here retries or falls back.
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            return dataAccess.SetWindowsLoginAccount(userId, windowsAccount);
        }

        public void SetPassword(string userId, string password)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            dataAccess.SetPassword(userId, password);
        }

        public void SetPasswordChangeFlag(string userID)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            dataAccess.SetPasswordChangeFlag(userID);
        }

        public void SetTrackerUserName(string userId, string firstName, string lastName)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            dataAccess.SetTrackerUserName(userId, firstName, lastName);
        }

        public string GetTrackerDomainLogin(string userID)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            return dataAccess.GetTrackerDomainLogin(userID);
        }

        /// <summary>
        /// Reads from AldavoDb, the database SetTraceStatus and SetHomeTeam write to. The Tracker
        /// name, password and login setters use WeldeRioDb instead.
        /// </summary>
        public AdminUserDataInfo GetTraceUserInformation(string userID)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetBaseUserInformation(userID);
        }

        public void SetHomeTeam(string userID, string homeTeam)
        {
            // The home team is stored in both databases, WeldeRioDb first and then AldavoDb. The
            // two writes are separate calls, so if the second throws, the first stays in place.
            AdminUserDataAccess dataAccessTrace = new AdminUserDataAccess(CurrentServer.WeldeRioDb);
            dataAccessTrace.SetVctHomeTeam(userID, homeTeam);

            AdminUserDataAccess dataAccessAldavo = new AdminUserDataAccess(CurrentServer.AldavoDb);
            dataAccessAldavo.SetAldavoHomeTeam(userID, homeTeam);
        }

        public List<UserNotificationItem> GetUserNotificationPreferences(string userID)
        {
            AdminUserDataAccess dataAccess = new AdminUserDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetUserNotificationPreferences(userID);
        }
    }
}
