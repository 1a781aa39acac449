/*
 * Represents a Tracker user on top of the shared base user and loads its settings from two
 * databases. Construction sets UserID and, unless retrieveSettings is false, checks tracker access
 * against WeldeRioDb. Only a verified user gets Demographics, Account and Permissions loaded, and
 * Permissions reads Account's home hospital, department and team, so Account must load first. Most
 * other members open a new UserDataAccess or another provider over AldavoDb, WeldeRioDb or a
 * caller-given connection string and forward one query or update. SetUserPreference reads before
 * it writes to choose between an insert and an update.
 */
namespace Trace.Clients.Tracker.Users
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using LandaRen.Core.Servers;
    using Trace.Clients.Tracker.Users.Models;
    using Trace.Clients.Tracker.Users.DataAccess;
    using Trace.Integration.Export.Admin.Profiles;
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Permissions, Account and Demographics have private setters and stay null when settings were
    /// not retrieved or the access check failed.
    /// </summary>
    [Serializable]
    public class User : Trace.Common.Users.User
    {
        /// <summary>
        /// Reset to false at the start of every access check and left false if that check throws.
        /// </summary>
        public bool IsValidTrackerUser { get; set; }

        public Permissions Permissions { get; private set; }

        public AccountDetails Account { get; private set; }

        public Demographics Demographics { get; private set; }

        /// <summary>
        /// Always runs the access check and loads settings if it passes. Exceptions from the
        /// settings loads are not caught here.
        /// </summary>
        public User(Server curServer, string userId)
            : base(curServer)
        {
            UserID = userId;
            Initialize();
        }

        /// <summary>
        /// With retrieveSettings false, only UserID is set. IsValidTrackerUser keeps its default of
        /// false, and Permissions, Account and Demographics stay null.
        /// </summary>
        public User(Server curServer, string userId, bool retrieveSettings)
            : base(curServer)
        {
            UserID = userId;
            if (retrieveSettings)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Settings load only when IsVerifiedTrackerUser returns true, and that call also records
        /// its result in IsValidTrackerUser.
        /// </summary>
        private void Initialize()
        {
            if(IsVerifiedTrackerUser())
            {
                RetrieveUserSettings();
            }
        }

        public void SaveDemographics()
        {
            Demographics.Save(CurrentServer, UserID);
        }

        /// <summary>
        /// Uses the userId argument rather than this instance's UserID, and runs against
        /// WeldeRioDb.
        /// </summary>
        public async Task UpdateSessionExpirationAsync(string userId)
        {
            var userProvider = new UserDataAccess(CurrentServer.WeldeRioDb);
            await userProvider.UpdateSessionExpirationAsync(userId);
        }

        /// <summary>
        /// Checks this user's own UserID against trackingNumber in AldavoDb. The static async form
        /// below takes the user ID and connection string from the caller instead.
        /// </summary>
        public bool HasPermissionsForTransaction(int trackingNumber)
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            return userProvider.HasPermissionsForTransaction(UserID, trackingNumber);
        }

        public static async Task<bool> HasPermissionsForTransactionAsync(int trackingNumber, string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return await userProvider.HasPermissionsForTransactionAsync(userId, trackingNumber);
        }

        public void UpdateLastLoggedInDate()
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            userProvider.UpdateLastLoggedInDate(UserID);
        }

        /// <summary>
        /// Queries WeldeRioDb, whereas the other active-user lookups in this class query AldavoDb.
        /// </summary>
        public static List<TrackerUserItem> GetActiveTrackerUsersByTeam(Server currentServer, string teamFilter)
        {
            var userProvider = new UserDataAccess(currentServer.WeldeRioDb);
            return userProvider.GetActiveTrackerUsersByTeam(teamFilter);
        }

        /// <summary>
        /// True when the team printer result has at least one row: 0 rows gives false and 2 rows
        /// gives true.
        /// </summary>
        public bool IsTeamPrinterAvailable(string teamId)
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            return userProvider.GetTeamPrinters(teamId).Rows.Count > 0;
        }

        /// <summary>
        /// Sets IsValidTrackerUser to false before trying. Any exception from building the data
        /// access or verifying leaves it false, so a failure reads as no access instead of
        /// propagating.
        /// </summary>
        private bool IsVerifiedTrackerUser()
        {
            IsValidTrackerUser = false;
            try
            {
                var userProvider = new UserDataAccess(CurrentServer.WeldeRioDb);
                IsValidTrackerUser = userProvider.VerifyTrackerUserAccess(UserID);
            }
            catch
            {
                IsValidTrackerUser = false;
            }
            return IsValidTrackerUser;
        }

        /// <summary>
        /// Account must be loaded before Permissions, which reads HomeHospital, HomeDepartment and
        /// HomeTeam from it. Demographics does not depend on either.
        /// </summary>
        private void RetrieveUserSettings()
        {
            Demographics = Demographics.GetUserDemographics(CurrentServer, UserID);
            Account = AccountDetails.GetAccountDetails(CurrentServer, UserID);
            Permissions = Permissions.GetUserPermissions(CurrentServer, Account.HomeHospital, Account.HomeDepartment, Account.HomeTeam, UserID);
        }

        /// <summary>
        /// Leaves this instance's Permissions property untouched and returns a fresh object for the
        /// hospital, department, team and user passed in, which need not be this user.
        /// </summary>
        public async Task<Permissions> RetrieveUserPermissionsAsync(string hospital, string department, string team, string userId)
        {
            return await Permissions.GetUserPermissionsAsync(CurrentServer, hospital, department, team, userId);
        }

        public static Collection<string> GetInsuranceProviders(string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return userProvider.GetInsuranceProviders(userId, string.Empty, 1000);
        }

        /// <summary>
        /// The team must have an active export Profile before GroupAccess is asked to authenticate
        /// userId; without one, GroupAccess is never consulted. Exceptions from either check
        /// propagate, unlike in the static overload.
        /// </summary>
        public bool IsUserEnabledToExportData(string userId, string teamId)
        {
            var exportProfile = new Profile(CurrentServer);
            if (!exportProfile.TeamHasActiveProfile(teamId))
            {
                return false;
            }

            var groupAccess = new GroupAccess(CurrentServer);
            return groupAccess.IsAuthenticated(userId);
        }

        /// <summary>
        /// Runs the same checks as the instance overload, but takes team first and turns any
        /// exception from the profile check into false. Exceptions from GroupAccess still
        /// propagate.
        /// </summary>
        public static bool IsUserEnabledToExportData(string team, string userId, Server currentServer)
        {
            try
            {
                var exportProfile = new Profile(currentServer);
                if (!exportProfile.TeamHasActiveProfile(team))
                {
                    return false;
                }
            }
            catch { return false; }

            var groupAccess = new GroupAccess(currentServer);
            return groupAccess.IsAuthenticated(userId);
        }

        /// <summary>
        /// Acts as an upsert: a null or empty stored value counts as missing and leads to an
        /// insert, and otherwise the value is updated. This costs two database calls.
        /// </summary>
        public void SetUserPreference(TrackerUserPreference preference, string preferenceValue)
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            if (string.IsNullOrEmpty(userProvider.RetrieveUserPreference(preference, UserID)))
            {
                userProvider.InsertUserPreference(preference, UserID, preferenceValue);
            }
            else
            {
                userProvider.UpdateUserPreference(preference, UserID, preferenceValue);
            }
        }

        public static string RetrieveUserPreference(string aldavoConnectionString, string userId, TrackerUserPreference preference)
        {
            var userProvider = new UserDataAccess(aldavoConnectionString);
            return userProvider.RetrieveUserPreference(preference, userId);
        }

        public static string RetrieveUserFlag(string aldavoConnectionString, string userId, string flag)
        {
            var userProvider = new UserDataAccess(aldavoConnectionString);
            return userProvider.RetrieveUserFlag(userId, flag);
        }

        /// <summary>
        /// Maps a null or empty stored value to defaultValue. With nothing stored and defaultValue
        /// "x", the result is "x"; with no default given, the result is null.
        /// </summary>
        public async Task<string> RetrieveUserPreferenceAsync(TrackerUserPreference preference, string defaultValue = null)
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            var preferenceValue = await userProvider.RetrieveUserPreferenceAsync(preference, UserID);
            return string.IsNullOrEmpty(preferenceValue) ? defaultValue : preferenceValue;
        }

        /// <summary>
        /// Static form of the method above, taking the connection string and user ID from the
        /// caller.
        /// </summary>
        public static async Task<string> RetrieveUserPreferenceAsync(string connectionString, string userId, TrackerUserPreference preference, string defaultValue = null)
        {
            var userProvider = new UserDataAccess(connectionString);
            var preferenceValue = await userProvider.RetrieveUserPreferenceAsync(preference, userId);
            return string.IsNullOrEmpty(preferenceValue) ? defaultValue : preferenceValue;
        }

        /// <summary>
        /// Both password methods call the base class's static helpers with this user's ID and
        /// WeldeRioDb.
        /// </summary>
        public bool ComparePassword(string password)
        {
            return Common.Users.User.ComparePassword(UserID, password, CurrentServer.WeldeRioDb);
        }

        public bool ChangePassword(string oldPassword, string password)
        {
            return Common.Users.User.ChangePassword(UserID, oldPassword, password, CurrentServer.WeldeRioDb);
        }

        /// <summary>
        /// Uses AccountDetailsDataAccess rather than UserDataAccess, over WeldeRioDb.
        /// </summary>
        public void ClearPasswordChangeFlag()
        {
            var userProvider = new AccountDetailsDataAccess(CurrentServer.WeldeRioDb);
            userProvider.ClearPasswordChangeFlag(UserID);
        }

        public List<UserListItem> GetUserList(string selectedHospital)
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            return userProvider.GetUserList(selectedHospital);
        }

        /// <summary>
        /// Passes only this user's UserID, whereas the static GetActiveTrackerUsersForHospital
        /// takes a hospital ID.
        /// </summary>
        public List<TrackerUserItem> GetActiveTrackerUsersForSameHospital()
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            return userProvider.GetActiveTrackerUsers(UserID);
        }

        public static List<TrackerUserItem> GetActiveTrackerUsersForHospital(Server currentServer, string hospitalId)
        {
            var userProvider = new UserDataAccess(currentServer.AldavoDb);
            return userProvider.GetActiveTrackerUsersForHospital(hospitalId);
        }

        public List<TrackerUserItem> GetActiveTrackerUsersForSameTeam()
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            return userProvider.GetActiveTrackerUsersForSameTeam(UserID);
        }

        /// <summary>
        /// Falls back to ("User", aldavoUserId) only when both names come back null or empty; if
        /// just one is empty, the pair is returned unchanged. For example, ("", "") for id "42"
        /// becomes ("User", "42").
        /// </summary>
        public static (string FirstName, string LastName) GetTraceUserName(string connectionString, string aldavoUserId)
        {
            var userProvider = new UserDataAccess(connectionString);
            var userName = userProvider.GetUserName(aldavoUserId);
            if (string.IsNullOrEmpty(userName.FirstName) && string.IsNullOrEmpty(userName.LastName))
            {
                userName = ("User", aldavoUserId);
            } 

            return userName;
        }

        public static int GetTraceUserId(string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return userProvider.GetTraceUserId(userId);
        }

        public static (string Team, string Hospital) GetUserTeamAndHospital(string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return userProvider.GetUserTeamAndHospital(userId);
        }

        public static async Task<(string Team, string Hospital)> GetUserTeamAndHospitalAsync(string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return await userProvider.GetUserTeamAndHospitalAsync(userId);
        }

        public static string GetUserAccountNumber(string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return userProvider.GetUserAccountNumber(userId);
        }

        public static string[] GetUserSecurityGroups(string userId, string connectionString)
        {
            var userProvider = new UserDataAccess(connectionString);
            return userProvider.GetUserSecurityGroups(userId);
        }

        /// <summary>
        /// Runs against AldavoDb without passing this user's ID.
        /// </summary>
        public bool IsUrgentRulesSetup()
        {
            var userProvider = new UserDataAccess(CurrentServer.AldavoDb);
            return userProvider.IsUrgentRulesSetup();
        }
    }
}
