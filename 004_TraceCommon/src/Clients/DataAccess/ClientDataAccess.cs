/*
 * Static helpers that read user, flag, setting, fax, custom-field and updater data from SQL Server
 * through Dapper. Every method opens its own SqlConnection from the connection string it is given,
 * runs one text query or stored procedure, and maps the rows into typed DataSet rows or tables,
 * model objects or plain lists. Most methods catch any exception, log it through Log.LogException
 * and return null or an empty value, while GetFlagUser, GetUserFlagByName,
 * GetQuickIndexCustomFieldUserFlag, GetExportFlag and the address book methods let exceptions
 * reach the caller. Some methods build on others: GetSystemFlag calls GetHDTDataForUser,
 * GetStandardFields calls GetHomeTeamForUser, which calls GetUser, and
 * GetUpdaterProductVersionDirectory calls GetUpdaterProductVersion. The two flag lookups that take
 * a FlagUser expect one built by GetFlagUser. The class keeps no state between calls.
 */
namespace Trace.Common.Clients.DataAccess
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using Dapper;
    using global::QuickIndexing;
    using Trace.Common.Clients.Fax;
    using Trace.Common.Clients.Fax.Models;
    using LandaRen.Core;
    using LandaRen.Core.Utilities;

    #endregion

    /// <summary>
    /// The Client Data Access class
    /// </summary>
    public static class ClientDataAccess
    {
        #region GetUser

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>UserRow</returns>
        public static ClientDataSet.UserRow GetUser(string userId, string connectionString)
        {
            // Any failure while connecting, querying or merging is logged and turned into a null
            // result, so callers cannot tell a missing user from a database error.
            try
            {
                // The three-part name Aldavo.dbo.RHA points the query at that database, whatever
                // the connection's default database is.
                const string CMD = "SELECT FirstName, LastName, HomeTeam, Active FROM Aldavo.dbo.RHA WHERE RHA_ID = @UserID";

                // The typed table gives callers typed accessors such as IsHomeTeamNull and
                // HomeTeam on the returned row.
                ClientDataSet.UserDataTable dt = new ClientDataSet.UserDataTable();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { UserID = userId }, commandType: CommandType.Text))
                {
                    // The reader is first loaded into a plain DataTable and then merged, so the
                    // typed table takes the rows by matching column names.
                    DataTable table = new DataTable();
                    table.Load(reader);
                    dt.Merge(table);
                    // No matching RHA_ID gives an empty table and a null return. Callers such as
                    // GetHomeTeamForUser must handle that.
                    if (dt.Rows.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // Only the first row is returned. Any further rows with the same RHA_ID
                        // are dropped.
                        return dt[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetUser", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return null;
            }
        }

        #endregion

        #region GetQuickIndexingFlagUser

        /// <summary>
        /// Builds the FlagUser needed by the two flag lookups below. The inner join matches the
        /// user's HomeTeam to TeamMaster.Team, so a user whose team has no TeamMaster row gives no
        /// result. The column aliases line up with the FlagUser property names so that Dapper can
        /// map them.
        /// </summary>
        public static FlagUser GetFlagUser(string userId, string connectionString)
        {
            const string cmd = @"
SELECT RHA_ID AS [RhaId], HomeTeam AS [TeamId], DepartmentID AS [DepartmentId], HospitalID AS [HospitalId]
FROM aldavo.dbo.rha rha
INNER JOIN aldavo.dbo.TeamMaster tm
  ON HomeTeam = Team
WHERE rha.RHA_ID = @UserId
";

            using (var con = new SqlConnection(connectionString))
            {
                // Single throws InvalidOperationException when there is no row or more than one.
                // There is no catch here, so the caller gets the exception.
                return con.Query<FlagUser>(cmd, new { UserId = userId }).Single();
            }
        }

        /// <summary>
        /// Resolves a true/false flag for the user's hospital, department, team and user ID. A
        /// FlagMaster column holding '!ALL' matches any value at that level. Sorting by UserID
        /// first, then Team, Department and Hospital, all descending, puts the most specific row
        /// first, as long as real IDs sort after '!ALL' in the column collation. For example, with
        /// rows ('!ALL' everywhere, 'FALSE') and (UserID = U1, other columns '!ALL', 'TRUE'), user
        /// U1 gets 'TRUE'.
        /// </summary>
        public static bool GetUserFlagByName(FlagUser user, string flagName, string connectionString)
        {
            // The Value_1 IN ('TRUE','FALSE') filter skips rows with any other text, so a broader
            // boolean row can win over a more specific non-boolean one.
            const string cmd = @"
SELECT TOP 1 Value_1
FROM aldavo.dbo.FlagMaster		
WHERE Flag = @FlagName
		AND (HospitalID = '!ALL' OR HospitalID = @HospitalID)
		AND (DepartmentID = '!ALL' OR DepartmentID = @DepartmentID)
		AND (Team = '!ALL' OR Team = @TeamID)
		AND (UserID = '!ALL' OR UserID = @UserID)
		AND Value_1 IN ('TRUE','FALSE')
		ORDER BY UserID DESC, Team DESC, DepartmentID DESC, HospitalID DESC
";
            using (var con = new SqlConnection(connectionString))
            {
                // TOP 1 means at most one row comes back. Single throws when none matches, and the
                // exception is not caught here.
                var value = con.Query<string>(cmd, new
                {
                    FlagName = flagName,
                    HospitalId = user.HospitalId,
                    DepartmentId = user.DepartmentId,
                    TeamId = user.TeamId,
                    UserId = user.RhaId
                }).Single();

                // ToBool turns the 'TRUE' or 'FALSE' text into the result.
                return value.ToBool();
            }
        }

        /// <summary>
        /// Uses the same ordering by specificity as GetUserFlagByName, with the flag name fixed to
        /// QuickIndexing_CustomField. It has no TRUE/FALSE filter, so whatever text is stored in
        /// Value_1 is returned.
        /// </summary>
        public static string GetQuickIndexCustomFieldUserFlag(FlagUser user, string connectionString)
        {
            const string cmd = @"
SELECT TOP 1 Value_1
FROM aldavo.dbo.FlagMaster		
WHERE Flag = @FlagName
		AND (HospitalID = '!ALL' OR HospitalID = @HospitalID)
		AND (DepartmentID = '!ALL' OR DepartmentID = @DepartmentID)
		AND (Team = '!ALL' OR Team = @TeamID)
		AND (UserID = '!ALL' OR UserID = @UserID)
		ORDER BY UserID DESC, Team DESC, DepartmentID DESC, HospitalID DESC
";
            using (var con = new SqlConnection(connectionString))
            {
                // SingleOrDefault returns null when no row matches. Callers must treat null as
                // "flag not set".
                var value = con.Query<string>(cmd, new
                {
                    FlagName = "QuickIndexing_CustomField",
                    HospitalId = user.HospitalId,
                    DepartmentId = user.DepartmentId,
                    TeamId = user.TeamId,
                    UserId = user.RhaId
                }).SingleOrDefault();

                return value;
            }
        }

        #endregion

        #region GetUserIDFromEmail

        /// <summary>
        /// Gets the user ID from the email address.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>UserID</returns>
        public static string GetUserIDFromEmail(string emailAddress, string connectionString)
        {
            // Errors are logged and turned into an empty string, the same value as for an unknown
            // address.
            try
            {
                const string CMD = "WeldeRio.dbo.User_GetIDFromEmail";

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // DefaultIfEmpty(string.Empty).First() gives an empty string when the
                    // procedure returns no rows, and the first value when it returns several.
                    return con.Query<string>(CMD, new { EmailAddress = emailAddress }, commandType: CommandType.StoredProcedure).DefaultIfEmpty(string.Empty).First();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetUserIDFromEmail", "Email: " + emailAddress, ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

        #region GetHospitalIdForUser

        /// <summary>
        /// Looks up the hospital through the user's TeamMasterId. GetFlagUser instead joins on
        /// HomeTeam = Team, so the two lookups can disagree if those links differ.
        /// </summary>
        public static string GetHospitalIdForUser(string userId, string connectionString)
        {
            try
            {
                // The LEFT JOIN with ISNULL gives an empty string when the user has no matching
                // TeamMaster row, so the query still returns one row for a known user.
                const string CMD = "SELECT ISNULL(t.HospitalID, '') FROM Aldavo.dbo.RHA r LEFT JOIN Aldavo.dbo.TeamMaster t ON r.TeamMasterId = t.TeamMasterId WHERE r.RHA_ID = @UserID";

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // For an unknown user the query returns no rows, and First throws. The catch
                    // below logs it and returns an empty string.
                    return con.Query<string>(CMD, new { UserID = userId }).First();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetHospitalIdForUser", "UserId: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

        #region GetExportFlag

        /// <summary>
        /// Gets the export flag.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>bool</returns>
        public static bool GetExportFlag(string userId, string connectionString)
        {
            // No try/catch here, so connection and procedure errors reach the caller.
            const string cmd = "Aldavo.dbo.TransferGroupPermissions_IsUserEnabled";

            using (var con = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Any positive count means enabled. No rows becomes 0 through DefaultIfEmpty,
                // which gives false.
                return con.Query<int>(cmd, new { UserID = userId }, commandType: CommandType.StoredProcedure).DefaultIfEmpty(0).First() > 0;
            }
        }
        #endregion

        #region Get SK Setting Value

        /// <summary>
        /// Gets the SK setting value.
        /// </summary>
        /// <param name="userId">The userId.</param>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="userOnlyFlag">A flag of whether to pull only user SK flags or not</param>
        /// <returns>The setting value.</returns>
        public static string GetSKSettingValue(string userId, string settingName, string connectionString, bool userOnlyFlag)
        {
            // userOnlyFlag picks between the two stored procedures. Both get the same UserID and
            // SettingName parameters and are read the same way below.
            string CMD = userOnlyFlag ? "WeldeRio.dbo.SKSettings_GetSettingValueForUserOnly" : "WeldeRio.dbo.SKSettings_GetSettingValue";

            try
            {
                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { UserID = userId, SettingName = settingName }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    // Only the SettingValue column of the first row is read. A DBNull value
                    // becomes an empty string through ToString, so an empty result can mean no row
                    // or a null value.
                    return table.Rows.Count > 0 ? table.Rows[0]["SettingValue"].ToString() : string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetSKSettingValue", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

        #region Get User HDT Data

        /// <summary>
        /// Gets the HDT data for a user (team, department, and hospital).
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>HDTDataRow</returns>
        public static ClientDataSet.HDTDataRow GetHDTDataForUser(string userId, string connectionString)
        {
            // Returns null both when the user has no row and when the call fails. GetSystemFlag
            // relies on this null to stop early.
            try
            {
                const string CMD = "Aldavo.dbo.GetTeamDeptHospForUser";

                ClientDataSet.HDTDataDataTable dt = new ClientDataSet.HDTDataDataTable();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { UserID = userId }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    dt.Merge(table);
                    // The typed row exposes IsTeamNull, IsDepartmentIDNull and IsHospitalIDNull,
                    // which GetSystemFlag checks before it reads each value.
                    return dt.Rows.Count == 0 ? null : dt[0];
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetHDTDataForUser", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return null;
            }
        }

        #endregion

        #region GetSystemFlag

        /// <summary>
        /// Gets the flag value
        /// Flags take priority from User to Team to Department to Hospital
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="flagName">Name of the flag.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>string</returns>
        public static string GetSystemFlag(string userId, string flagName, string connectionString)
        {
            // Uses two separate connections: one inside GetHDTDataForUser for the user's team,
            // department and hospital, and one for the flag query itself.
            try
            {
                // IN ('!ALL', @X) is the same wildcard match as in GetUserFlagByName. The same
                // descending ORDER BY makes TOP 1 return the most specific row. Unlike
                // GetUserFlagByName, this query does not filter on the value.
                const string CMD = "SELECT TOP 1 Value_1 FROM aldavo.dbo.FlagMaster WHERE Flag = @FlagName AND HospitalID IN ('!ALL', @HospitalID) AND DepartmentID IN ('!ALL', @DepartmentID) AND Team in ('!ALL', @TeamID) AND UserID IN ('!ALL', @UserID) ORDER BY UserID DESC, Team DESC, DepartmentID DESC, HospitalID DESC";

                ClientDataSet.HDTDataRow hDTData = GetHDTDataForUser(userId, connectionString);

                // A user with no team, department or hospital data gets an empty string, the same
                // value as an unset flag or a failure.
                if (hDTData == null)
                {
                    return string.Empty;
                }

                // Null parts become empty strings. At that level the query then matches only
                // '!ALL' rows, or rows that store an empty ID.
                string team = hDTData.IsTeamNull() ? string.Empty : hDTData.Team;
                string department = hDTData.IsDepartmentIDNull() ? string.Empty : hDTData.DepartmentID;
                string hospital = hDTData.IsHospitalIDNull() ? string.Empty : hDTData.HospitalID;

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // No matching row gives an empty string through DefaultIfEmpty.
                    return con.Query<string>(CMD, new { FlagName = flagName, TeamID = team, HospitalID = hospital, DepartmentID = department, UserID = userId }).DefaultIfEmpty(string.Empty).First();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetSystemFlag", "User ID: " + userId + "; Flag Name: " + flagName, ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

        #region Get Payer List

        /// <summary>
        /// Gets the payers.
        /// </summary>
        /// <param name="userId">The userId.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>A List of Payer</returns>
        public static List<string> GetPayerList(string userId, string connectionString)
        {
            // The stored procedure receives the user ID. The rows are flattened to their
            // InsCompName values, in the order the procedure returns them.
            try
            {
                const string CMD = "Aldavo.dbo.getPatientInsuranceValues";

                List<string> payers = new List<string>();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { UserID = userId }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    // ToString on a DBNull InsCompName gives an empty string, so null names appear
                    // in the list as empty entries, not as gaps.
                    payers.AddRange(table.Rows.Cast<DataRow>().Select(row => row["InsCompName"].ToString()));
                }

                return payers;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetPayerList", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                // Errors give an empty list, which looks the same as a user with no payers.
                return new List<string>();
            }
        }

        #endregion

        #region Get Blacklist Numbers

        /// <summary>
        /// Gets the blacklist numbers.
        /// </summary>
        /// <param name="userId">The User Id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>A list of blacklisted fax numbers</returns>
        public static List<string> GetBlacklistNumbers(string userId, string connectionString)
        {
            try
            {
                // userId is not sent to the procedure and is used only in the error log. The
                // procedure always gets ApplicationID = 1.
                const string CMD = "Aldavo.dbo.FC_Blacklist_RetrieveByType";

                List<string> numbers = new List<string>();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { ApplicationID = 1 }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    // Each FaxNumber is converted to text. Duplicates from the procedure are kept.
                    numbers.AddRange(table.Rows.Cast<DataRow>().Select(row => row["FaxNumber"].ToString()));
                }

                return numbers;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetBlacklistNumbers", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new List<string>();
            }
        }

        #endregion

        #region Get Tracking Number Block

        /// <summary>
        /// Gets a block of tracking numbers.
        /// Mostly used for fax coversheets.
        /// </summary>
        /// <param name="userId">The User Id.</param>
        /// <param name="count">The size of the number block</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>A list of tracking numbers</returns>
        public static List<int> GetTrackingNumberBlock(string userId, int count, string connectionString)
        {
            // count is passed to the procedure as TrackNoQuantity. The list holds as many numbers
            // as the procedure returns, which this code does not check against count.
            try
            {
                const string CMD = "Aldavo.dbo.GetTrackNoBlock";

                List<int> numbers = new List<int>();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { UserId = userId, TrackNoQuantity = count }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    // The direct (int) cast needs TrackNo to be a non-null int. Any other value
                    // throws, and the catch returns an empty list.
                    numbers.AddRange(table.Rows.Cast<DataRow>().Select(row => (int)row["TrackNo"]));
                }

                return numbers;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetTrackingNumberBlock", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                // An empty list stands for failure, so callers should check the count before using
                // the block.
                return new List<int>();
            }
        }

        #endregion

        #region Updater

        #region Get Updater Product Version

        /// <summary>
        /// Gets the updater product version.
        /// </summary>
        /// <param name="applicationCode">The application code.</param>
        /// <param name="serverId">The server id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>The product version.</returns>
        public static string GetUpdaterProductVersion(string applicationCode, int serverId, string connectionString)
        {
            try
            {
                const string CMD = "WeldeRio.dbo.GetProductVersion";

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // Returns the first version string for the application and server pair, or an
                    // empty string when there is none or the call fails.
                    return con.Query<string>(CMD, new { ApplicationCode = applicationCode, ServerID = serverId }, commandType: CommandType.StoredProcedure).DefaultIfEmpty(string.Empty).First();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetUpdaterProductVersion", string.Format("Application Code: {0}; Server ID: {1}", applicationCode, serverId), ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

        #region Get Updater Product Version Directory

        /// <summary>
        /// Gets the updater product version directory.
        /// </summary>
        /// <param name="applicationCode">The application code.</param>
        /// <param name="serverId">The server id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>The updater product version directory.</returns>
        public static string GetUpdaterProductVersionDirectory(string applicationCode, int serverId, string connectionString)
        {
            // Builds a path from two separate lookups: the base directory from
            // GetProductVersionDirectory and the version from GetUpdaterProductVersion. If either
            // is blank, the result is an empty string.
            try
            {
                const string CMD = "WeldeRio.dbo.GetProductVersionDirectory";

                string directory;

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // The first connection is closed when this using block ends.
                    // GetUpdaterProductVersion then opens its own connection.
                    directory = con.Query<string>(CMD, new { ApplicationCode = applicationCode, ServerID = serverId }, commandType: CommandType.StoredProcedure).DefaultIfEmpty(string.Empty).First();

                    // A null, empty or whitespace directory stops here, so the version is never
                    // queried.
                    if (string.IsNullOrWhiteSpace(directory))
                    {
                        return string.Empty;
                    }
                }

                string productVersion = GetUpdaterProductVersion(applicationCode, serverId, connectionString);

                if (string.IsNullOrWhiteSpace(productVersion))
                {
                    return string.Empty;
                }

                // Path.Combine joins the two parts with the platform separator. For example,
                // directory "Updates" and version "V" give "Updates\V" on Windows. If
                // productVersion is rooted, Path.Combine returns it alone.
                return Path.Combine(directory, productVersion);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetUpdaterProductVersionDirectory", string.Format("Application Code: {0}; Server ID: {1}", applicationCode, serverId), ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

        #endregion

        #region Faxing

        #region GET

        #region Get Fax Favorites for User

        /// <summary>
        /// Gets the fax favorites for user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>List of FaxFavorite</returns>
        public static List<FaxFavorite> GetFaxFavoritesForUser(string userId, string connectionString)
        {
            // The column aliases shape each UserTeamContacts row into a FaxFavorite. FaxFavoriteID
            // and ServerID are always 0 in the result.
            try
            {
                // Only rows with ContactType = 2 owned by this UserID are read, sorted by the
                // DestinationName alias.
                const string CMD = "SELECT Company AS DestinationName, 0 AS FaxFavoriteID, Fax AS PhoneNumber, 0 AS ServerID, TeamID, UserID FROM WeldeRio.dbo.UserTeamContacts WHERE ContactType = 2 AND UserID = @UserID ORDER BY DestinationName";

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    return con.Query<FaxFavorite>(CMD, new { UserID = userId }).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetFaxFavoritesForUser", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new List<FaxFavorite>();
            }
        }
        #endregion

        #region Get Fax Favorites for Team

        /// <summary>
        /// Gets the fax favorites for team.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>List of FaxFavorite</returns>
        public static List<FaxFavorite> GetFaxFavoritesForTeam(string teamId, string connectionString)
        {
            try
            {
                // Same mapping as GetFaxFavoritesForUser, filtered by TeamID, so a contact owned
                // by the user but not the team is not included.
                const string CMD = "SELECT Company AS DestinationName, 0 AS FaxFavoriteID, Fax AS PhoneNumber, 0 AS ServerID, TeamID, UserID FROM WeldeRio.dbo.UserTeamContacts WHERE ContactType = 2 AND TeamID = @TeamID ORDER BY DestinationName";

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    return con.Query<FaxFavorite>(CMD, new { TeamID = teamId }).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetFaxFavoritesForTeam", "Team ID: " + teamId, ex, System.Diagnostics.TraceEventType.Error);
                return new List<FaxFavorite>();
            }
        }

        #endregion

        #region Get Email Addresses

        /// <summary>
        /// Gets the email favorites.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="teamId">The team id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>List of StandardEmailFavorite</returns>
        public static List<StandardEmailFavorite> GetStandardEmailFavorites(string userId, string teamId, string connectionString)
        {
            // Returns contacts with ContactType = 1 that belong to the user or to the team, sorted
            // by LastName. A row matching both conditions is still returned only once.
            try
            {
                const string cmd = "SELECT UserTeamContactID AS EmailFavoriteId, FirstName, LastName, EmailAddress, TeamID AS TeamId, UserID AS UserId FROM WeldeRio.dbo.UserTeamContacts WHERE ContactType = 1 AND (UserID = @UserID OR TeamID = @TeamID) ORDER BY LastName";

                using (var con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // The anonymous object's properties userId and teamId fill @UserID and
                    // @TeamID. SQL Server matches parameter names without regard to case.
                    return con.Query<StandardEmailFavorite>(cmd, new { userId, teamId }).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetStandardEmailFavorites", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new List<StandardEmailFavorite>();
            }
        }

        #endregion

        #region Get Fax Speed Dials

        /// <summary>
        /// Gets the fax recipients.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>FaxRecipientsDataTable</returns>
        public static ClientDataSet.FaxRecipientsDataTable GetFaxRecipients(string userId, string connectionString)
        {
            try
            {
                // The procedure is called with no parameters. userId is used only for the log
                // message, so every caller gets the same speed-dial list.
                const string CMD = "Aldavo.dbo.FC_GetSpeedDials";

                ClientDataSet.FaxRecipientsDataTable dt = new ClientDataSet.FaxRecipientsDataTable();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, null, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    dt.Merge(table);
                    // Merging into the typed FaxRecipientsDataTable gives callers the typed
                    // columns. The table is returned even when it is empty.
                    return dt;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetFaxRecipients", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new ClientDataSet.FaxRecipientsDataTable();
            }
        }

        /// <summary>
        /// The procedure name has no database or schema, so it runs in the connection's default
        /// database. There is no try/catch, so errors reach the caller.
        /// </summary>
        public static List<AddressBookItem> GetFaxAddressBook(string hospitalId, string connectionString)
        {
            const string cmd = @"Fax_GetAddressBook";

            using (var con = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Dapper buffers the rows by default. The OrderBy by FaxDestination happens in
                // memory, and ToList below runs it while still inside the using block.
                var addressBookItems = con.Query<AddressBookItem>(cmd, new
                {
                    HospitalId = hospitalId
                }, commandType: CommandType.StoredProcedure).OrderBy(e => e.FaxDestination);

                return addressBookItems.ToList();
            }
        }

        /// <summary>
        /// Reads every address book entry for the hospital. The overload below narrows this to one
        /// dial ID.
        /// </summary>
        public static List<AddressBookItemEntry> GetFaxAddressBookEntries(string hospitalId, string connectionString)
        {
            const string cmd = @"Fax_GetAddressBookEntries";

            using (var con = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                var addressBookEntries = con.Query<AddressBookItemEntry>(cmd, new
                {
                    HospitalId = hospitalId
                }, commandType: CommandType.StoredProcedure).OrderBy(e => e.FaxDestination);

                return addressBookEntries.ToList();
            }
        }

        /// <summary>
        /// Same as the hospital-wide overload, with DialId also sent to a separate procedure. The
        /// results are sorted in memory by FaxDestination.
        /// </summary>
        public static List<AddressBookItemEntry> GetFaxAddressBookEntries(int dialId, string hospitalId, string connectionString)
        {
            const string cmd = @"Fax_GetAddressBookEntriesByDialId";

            using (var con = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                var addressBookEntries = con.Query<AddressBookItemEntry>(cmd, new
                {
                    DialId = dialId,
                    HospitalId = hospitalId
                }, commandType: CommandType.StoredProcedure).OrderBy(e => e.FaxDestination);

                return addressBookEntries.ToList();
            }
        }

        #endregion

        #endregion

        #endregion

        #region Custom Fields

        #region Get Custom Fields

        /// <summary>
        /// Gets the custom fields.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>CustomFieldsDataTable</returns>
        public static ClientDataSet.CustomFieldsDataTable GetCustomFields(string userId, string connectionString)
        {
            // Uses the Custom schema of the Aldavo database. Errors give an empty typed table,
            // which looks the same as a user with no custom fields.
            try
            {
                const string CMD = "Aldavo.Custom.GetFields";

                ClientDataSet.CustomFieldsDataTable dt = new ClientDataSet.CustomFieldsDataTable();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { UserID = userId }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    // The merge copies the procedure's columns into the typed
                    // CustomFieldsDataTable by name.
                    dt.Merge(table);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetCustomFields", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new ClientDataSet.CustomFieldsDataTable();
            }
        }

        #endregion

        #region Get Standard Fields

        /// <summary>
        /// The metadata is looked up by the user's home team, not by the user ID.
        /// </summary>
        public static ClientDataSet.StandardFieldsDataTable GetStandardFields(string userId, string connectionString)
        {
            try
            {
                const string CMD = "Aldavo.dbo.StandardFieldMetaData_Retrieve";
                // GetHomeTeamForUser opens its own connection through GetUser, and returns an
                // empty string for an unknown user or a null team. The procedure then gets Team =
                // ''.
                string team = GetHomeTeamForUser(userId, connectionString);

                ClientDataSet.StandardFieldsDataTable dt = new ClientDataSet.StandardFieldsDataTable();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                using (var reader = con.ExecuteReader(CMD, new { Team = team }, commandType: CommandType.StoredProcedure))
                {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    dt.Merge(table);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetStandardFields", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return new ClientDataSet.StandardFieldsDataTable();
            }
        }

        #endregion

        #region Get Patient Photo

        /// <summary>
        /// Gets the patient photo.
        /// </summary>
        /// <param name="hl7VisitId">The HL7 visit id.</param>
        /// <param name="visitId">The visit id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>byte[]</returns>
        public static byte[] GetPatientPhoto(int hl7VisitId, int visitId, string connectionString)
        {
            // Picks which ID to send to the procedure. visitId takes priority, hl7VisitId is used
            // only when visitId is not positive, and if neither is positive no query runs.
            try
            {
                const string CMD = "Aldavo.dbo.GetPatientPhoto";
                DataTable dt;

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // For example, visitId 0 with hl7VisitId 42 skips this branch and queries by
                    // HL7VisitID. visitId 5 queries by VisitID, whatever hl7VisitId is.
                    if (visitId > 0)
                    {
                        using (var reader = con.ExecuteReader(CMD, new { VisitID = visitId }, commandType: CommandType.StoredProcedure))
                        {
                            dt = new DataTable();
                            dt.Load(reader);
                        }
                    }
                    else if (hl7VisitId > 0)
                    {
                        using (var reader = con.ExecuteReader(CMD, new { HL7VisitID = hl7VisitId }, commandType: CommandType.StoredProcedure))
                        {
                            dt = new DataTable();
                            dt.Load(reader);
                        }
                    }
                    else
                    {
                        // No usable ID gives an empty array without touching the database.
                        return new byte[0];
                    }
                }

                // Only the Photo column of the first row is read. If there is no row, or Photo is
                // DBNull, this throws, and the catch returns an empty array.
                return (byte[])dt.Rows[0]["Photo"];
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetPatientPhoto", string.Format("Visit ID: {0}; HL7 Visit ID: {1}", visitId, hl7VisitId), ex, System.Diagnostics.TraceEventType.Error);
                // An empty array stands for no photo and for failure alike, so callers should
                // check the length.
                return new byte[0];
            }
        }

        #endregion


        #region Get Selection Field Values

        /// <summary>
        /// Gets the selection field values.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="fieldId">The field id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>List of string</returns>
        public static List<string> GetSelectionFieldValues(string userId, int fieldId, string connectionString)
        {
            try
            {
                // Values for a selection field depend on the field ID and the user's home team.
                // Both are read over one connection, and Dapper opens and closes it around each
                // call.
                const string CMD = "Aldavo.Custom.GetSelectFieldValues";

                List<string> selectValues = new List<string>();

                using (SqlConnection con = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // This gets the home team through the Rha_GetUserHomeTeam procedure, not
                    // GetHomeTeamForUser. SingleOrDefault gives null when there is no row and
                    // throws when there are several, and the catch handles that.
                    var team = con.Query<string>("Rha_GetUserHomeTeam", new { UserID = userId }, commandType: CommandType.StoredProcedure).SingleOrDefault();

                    // The team is sent as Team2. A null team is still sent, and the procedure
                    // decides what that matches.
                    using (var reader = con.ExecuteReader(CMD, new { FieldId = fieldId, Team2 = team }, commandType: CommandType.StoredProcedure))
                    {
                        DataTable table = new DataTable();
                        table.Load(reader);
                        // Each SelectValue is converted to text in the order the procedure returns
                        // it. DBNull values become empty strings.
                        selectValues.AddRange(table.Rows.Cast<DataRow>().Select(row => row["SelectValue"].ToString()));
                    }
                }

                return selectValues;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetSelectionFieldValues", string.Format("User ID: {0}; Field ID: {1}", userId, fieldId), ex, System.Diagnostics.TraceEventType.Error);
                return new List<string>();
            }
        }

        #endregion

        #endregion

        #region Get Home Team for user

        /// <summary>
        /// Gets the home team for user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>string</returns>
        public static string GetHomeTeamForUser(string userId, string connectionString)
        {
            try
            {
                // GetUser returns null for an unknown user or a failed query. The next line then
                // throws NullReferenceException, and the catch turns it into an empty string.
                var user = GetUser(userId, connectionString);
                // A null HomeTeam column also gives an empty string, so callers cannot tell "no
                // team" from "no user".
                return user.IsHomeTeamNull() ? string.Empty : user.HomeTeam;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "ClientDataAccess.GetHomeTeamForUser", "User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }
        }

        #endregion

    }
}
