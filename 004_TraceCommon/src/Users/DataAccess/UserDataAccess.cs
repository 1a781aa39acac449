using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Trace.Common.Users.Models;
using LandaRen.Core;
using LandaRen.Core.Encryption;
using LandaRen.Core.Utilities;

namespace Trace.Common.Users.DataAccess
{
    public class UserDataAccess
    {
        private readonly string connectionString;
        public UserDataAccess(string connectionString)
        {
            // Every method opens its own connection from this sanitized string, and each
            // connection is disposed when its call ends.
            this.connectionString = connectionString.SanitizeConnectionString();
        }

        #region Data Access

        public DataTable GetAllHospitalUsers()
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (var reader = connection.ExecuteReader("Rha_GetAllUsers", commandType: CommandType.StoredProcedure))
            {
                // Load reads the whole result set before the reader and connection are disposed,
                // so the returned table stays usable.
                DataTable toReturn = new DataTable();
                toReturn.Load(reader);
                return toReturn;
            }
        }

        internal bool CheckUserExistsAndActive(string userID)
        {
            string sQuery = @"IF EXISTS (SELECT 1 FROM aldavo.dbo.RHA where RHA_ID = @UserID AND Active='Y')
	SELECT 1
ELSE
	SELECT 0;";
            using (SqlConnection connection = new SqlConnection(connectionString))
                return connection.Query<bool>(sQuery, new { UserID = userID }, commandType: CommandType.Text).Single();
        }

        public string GetUserRhaFromEmail(string userId)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    List<string> rhaId = connection.Query<string>("User_GetIDFromEmail",
                        new { userId = userId },
                        commandType: CommandType.StoredProcedure).ToList();
                    // No rows, several rows, or a blank value all give null. So does any
                    // exception, through the catch, so callers cannot tell a failure from no
                    // match.
                    if (rhaId.Count != 1 || string.IsNullOrWhiteSpace(rhaId.First()))
                    {
                        return null;
                    }

                    return rhaId.First();
                }
            }
            catch
            {
                return null;
            }
        }

        public string GetUserRhaFromIdentifier(string userIdentifier)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    List<string> rhaId = connection.Query<string>("AutoIndexEvents_GetRhaIdFromAnonymousUserInfo",
                        new { anonymousUserInfo = userIdentifier },
                        commandType: CommandType.StoredProcedure).ToList();
                    // Same rule as GetUserRhaFromEmail: no rows, several rows, a blank value or an
                    // exception all give null.
                    if (rhaId.Count != 1 || string.IsNullOrWhiteSpace(rhaId.First()))
                    {
                        return null;
                    }

                    return rhaId.First();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This function will grab the name of a user from the RHA table, it will return the name of the user if found else it will return null.
        /// If null after calling this function you will know if you didn't find a user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string GetUserName(string userId)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // "Null means not found" only holds while User_GetName returns at most one row.
                // More than one row throws.
                return connection
                    .Query<string>("User_GetName",
                                    new { userId },
                                    commandType: CommandType.StoredProcedure)
                                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// This function will grab the all the users from the same hospital.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable GetUsersFromSameHospital(string userId)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (var reader = connection.ExecuteReader("User_GetOtherUsersFromHospital",
                new { @userId = userId },
                commandType: CommandType.StoredProcedure))
            {
                DataTable toReturn = new DataTable();
                toReturn.Load(reader);
                return toReturn;
            }
        }

        /// <summary>
        /// This function will grab the user id for the user based off authentication code
        /// </summary>
        /// <param name="authenticationCode">The code for the QR login and for app to identify the user</param>
        /// <returns> UserId or NULL if the code not found</returns>
        public string GetRhaIdByAuthenticationCode(string authenticationCode)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Null when the code is unknown. More than one matching row throws instead of
                // returning null.
                return connection
                    .Query<string>(
                        "GetRhaFromSecurityCode",
                        new { authenticationCode },
                        commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns all the users in the user table. This table contains all the primary_key, salts etc.
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet GetAllUsers()
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (var reader = connection.ExecuteReader(
                "RHA_GetBasicUserAccountDetails",
                new { userId = (string)null },
                commandType: CommandType.StoredProcedure))
            {
                DataTable table = new DataTable();
                table.Load(reader);
                // The loaded table is the new DataSet's only table, Tables[0].
                return new DataSet() { Tables = { table } };
            }
        }

        /// <summary>
        /// This function will try to get the password salt for the provided user. If no salt is  present it will return null.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Guid? GetPasswordSaltForUser(string userId)
        {
            Guid? toReturn = null;
            using (SqlConnection connection = new SqlConnection(connectionString))
                toReturn = connection
                    .ExecuteScalar<Guid?>("Password_GetSalt",
                                            new { userId },
                                    commandType: CommandType.StoredProcedure);
            return toReturn;
        }

        /// <summary>
        /// This function will create a salt for the user provided.
        /// </summary>
        /// <param name="userId">User Id for the user.</param>
        /// <returns>The salt for the user as a byte array.</returns>
        public Guid? CreateSaltForUser(string userId)
        {
            // Each call makes a new random salt. A hash can only be checked with the salt it was
            // made from, so UpdatePasswordForUser must follow with this same value.
            Guid? newSalt = Guid.NewGuid();
            byte[] bSalt = newSalt.Value.ToByteArray();
            using (SqlConnection connection = new SqlConnection(connectionString))
                connection
                    .Execute("Password_UpdateSalt",
                    new { userId, salt = bSalt },
                    commandType: CommandType.StoredProcedure);
            return newSalt;
        }

        /// <summary>
        /// This function will update the hashed password for the given user. This requires a salt for the user already
        /// to be present in the user database table.
        /// </summary>
        /// <param name="userId">User ID of the user.</param>
        /// <param name="password">Password in UTF-8 Encoding</param>
        /// <param name="salt">Guid converted to a byte array .net 4.7 didn't have a toByteArray function for GUIDs. 
        /// If set to null it will lookup the salt. You need to call GetPasswordSaltForUser which will return null if the user hasn't
        /// been given a salt. If null, you will need to call CreateSaltForUser to create one; then try again.</param>
        /// <returns>BOOL SUCCESS or FAILED.</returns>
        public bool UpdatePasswordForUser(string userId, string password, Guid? salt)
        {
            // With no salt this returns false without touching the database. Callers must create
            // the salt first, as ChangePassword does.
            if (salt == null)
                return false;
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            // Guid.ToByteArray gives the 16 bytes in .NET's own layout. Every place that hashes
            // must convert the salt the same way, or hash and check disagree.
            byte[] bSalt = ((Guid)salt).ToByteArray();
            // This iteration count must equal the one in DoesPasswordMatchForUser and
            // SetUserPassword. Changing only one makes stored hashes stop matching.
            int iterations = 30000;
            byte[] hashBytes = PasswordHashing.HashPassword(passwordBytes, bSalt, iterations);

            using (SqlConnection connection = new SqlConnection(connectionString))
                connection
                    .Execute("Password_UpdateHash",
                    new { userId, hash = hashBytes },
                    commandType: CommandType.StoredProcedure);

            // True only means the update ran without throwing. It says nothing about how many rows
            // were changed.
            return true;
        }

        /// <summary>
        /// This function will create a password hash for you from the provided password.
        /// </summary>
        /// <param name="userId">User Id of the user you are changing the password for.</param>
        /// <param name="oldPassword">The plain text of the old password, for this use can provide anything if password doesn't match the old password
        /// it will fail</param>
        /// <param name="password">Plain text password, a override will be provided when hash provided to be used instead. This function 
        /// will fail if this is the same password as the current one.</param>
        /// <returns></returns>
        public bool ChangePassword(string userId, string oldPassword, string password)
        {
            // Ordinal comparison, so a change in letter case counts as a different password. This
            // check runs before any database call.
            if (oldPassword == password)
                return false;
            // The old password is verified before the salt lookup, so a wrong old password never
            // causes a salt to be created.
            if (!ComparePassword(userId, oldPassword))
                return false;
            var salt = GetPasswordSaltForUser(userId);
            // A user verified only by the older check may have no salt yet. One is created so the
            // new password is stored as a salted hash.
            if (salt == null)
                salt = CreateSaltForUser(userId);

            return UpdatePasswordForUser(userId, password, salt);
        }

        public bool DoesPasswordMatchForUser(string userId, string password, Guid? salt)
        {
            if (salt == null)
                return false;
            // The password is hashed as UTF-8 bytes. Storing and checking must use the same
            // encoding, or non-ASCII passwords never match.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            byte[] bSalt = ((Guid)salt).ToByteArray();
            int iterations = 30000;
            byte[] hashBytes = PasswordHashing.HashPassword(passwordBytes, bSalt, iterations);
            bool toReturn = false;
            using (SqlConnection connection = new SqlConnection(connectionString))
                toReturn = connection.ExecuteScalar<bool>(
                    "Password_DoesHashMatch",
                    new { userId, hash = hashBytes },
                    commandType: CommandType.StoredProcedure);
            return toReturn;
        }

        /// <summary>
        /// This function will compare the password inputed to the current one in the DB. First will attempt the new way.
        /// If not found will run the old way then will automatically convert the old passwords to the new way.
        /// </summary>
        /// <param name="userId">The User ID of the user who is changing the password</param>
        /// <param name="password">Plain text password to be compared.</param>
        /// <returns>TRUE if Pass Word compare FALSE if fails.</returns>
        public bool ComparePassword(string userId, string password)
        {
            var salt = GetPasswordSaltForUser(userId);
            // The salted hash is tried first. DoesPasswordMatchForUser returns false without a
            // database call when the user has no salt, so salt-less users always go to the check
            // below.
            if (DoesPasswordMatchForUser(userId, password, salt))
                return true;

            int? isreturned;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // On this path the plain password is passed to Password_CheckMatchOnly, and
                // nothing here writes a salted hash. Only LoginCredentialsCorrect rehashes after a
                // match on its older check.
                isreturned = connection
                    .Query<int?>("Password_CheckMatchOnly",
                    new { userId, password },
                    commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();
            }
            // Any non-zero value counts as a match, not just 1.
            return isreturned.GetValueOrDefault() != 0; // A returned row means that user was found,  0 if not
        }

        #region OBSOLETE

        /// <summary>
        /// This function will check the login credentials, it will authenticate a RHA user's email/username and password.
        /// </summary>
        /// <param name="userId">The user name being requested.</param>
        /// <param name="password">The given password</param>
        /// <returns>Boolean (true if passed, false if failed.)</returns>
        public bool LoginCredentialsCorrect(string userId, string password)
        {
            bool valid = false;

            var salt = GetPasswordSaltForUser(userId);
            // AuthVCTUser is only consulted when the salted check fails.
            if (DoesPasswordMatchForUser(userId, password, salt))
                return true;

            // Single throws unless AuthVCTUser returns exactly one row.
            using (SqlConnection connection = new SqlConnection(connectionString))
                valid = connection.Query<bool>(
                    "AuthVCTUser",
                    new { userId, password },
                    commandType: CommandType.StoredProcedure).Single();
            // Update the person to the new password hash when they log in and we convert.
            // Don't want this to happen internal as it increases risk of failure.
            if (valid)
            {
                // The result of UpdatePasswordForUser is ignored. The login still succeeds if the
                // rehash does not.
                if (salt == null)
                    salt = CreateSaltForUser(userId);
                UpdatePasswordForUser(userId, password, salt);
            }

            return valid;
        }
        #endregion

        /// <summary>
        /// This function will find a user from the provided domain name.
        /// </summary>
        /// <param name="domainName">Domain Name that was provided, we will append % before, in the db it is saved with no 
        /// domain username(DOMAIN\username).</param>
        /// <returns>Userid or NULL if no domain name matched</returns>
        public string GetUserFromDomain(string domainName)
        {
            string queryWithoutDomain = "SELECT tr.RHA_ID FROM welderio.dbo.RHA tr\r\n" +
                "\tinner join aldavo.dbo.RHA vr\r\n" +
                "\t\ton tr.RHA_ID = vr.RHA_ID\r\n" +
                "WHERE tr.DomainLogon LIKE @DomainLogon and vr.Active = 'Y'";

            string queryWithDomain = "SELECT tr.RHA_ID FROM welderio.dbo.RHA tr\r\n" +
                "\tinner join aldavo.dbo.RHA vr\r\n" +
                "\t\ton tr.RHA_ID = vr.RHA_ID\r\n" +
                "WHERE tr.DomainLogon = @DomainLogon and vr.Active = 'Y'";

            //From domain there is no \ since it is already split by the | character
            string domainLogon = domainName.Contains("\\") ? domainName : "%\\" + domainName;
            string query = domainName.Contains("\\") ? queryWithDomain : queryWithoutDomain;

            // QuerySingleOrDefault returns null for no match but throws when more than one row
            // matches. That, and any connection or query failure, lands in the catch below.
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                    return connection.QuerySingleOrDefault<string>(
                        query, new { DomainLogon = domainLogon }, commandType: CommandType.Text);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Transcriptionist,
                                 "UserDataAccess.GetUserFromDomain",
                                 "The domain login provided '" + domainName + "' matches more than one row in WeldeRio.RHA. This is an error in setup. Returning empty string to prohibit login.",
                                 ex,
                                 TraceEventType.Error);

                // Failure returns an empty string while no match returns null, so callers must
                // treat both null and empty as "no user".
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns true if user id is present in Aldavo
        /// This is an fix for the issue where a TraceId is associated to an A_Number and no email is available  
        /// </summary>
        public bool IsEmailAddressPresent(string userId)
        {
            using (var con = new SqlConnection(connectionString))
            {
                // The CASE always yields one row, so Single holds for a missing user too.
                var emailNotSet = con.Query<bool>(
                        @"SELECT CASE WHEN EXISTS (
    SELECT 1 FROM [Aldavo].[dbo].[RHA] where RHA_ID=@userID
)
THEN CAST(1 AS BIT)
ELSE CAST(0 AS BIT) END", new {userID = userId}, commandType: CommandType.Text).Single();
                return emailNotSet;
            }
        }

        public string GetEmailAddress(string userId)
        {
            using (var con = new SqlConnection(connectionString))
            {
                // Null for no row or a NULL EmailAddr. Throws if the RHA_ID appears on more than
                // one row.
                var emailAddress = con.Query<string>(
                    @"SELECT EmailAddr FROM [Aldavo].[dbo].[RHA] where RHA_ID=@UserID",
                    new {userID = userId}, commandType: CommandType.Text).SingleOrDefault();
                return emailAddress;
            }
        }

        /// <summary>
        /// This function will set a users password. This is the SC password.
        /// </summary>
        /// <param name="userId">The UserId the password is to be set.</param>
        /// <param name="password">New password plain text UTF-8 Encoding</param>
        public void SetUserPassword(string userId, string password)
        {
            var salt = GetPasswordSaltForUser(userId);
            // Incase test data wasn't inserted with salts, or the user is new.
            if (salt == null)
            {
                // These are the same steps as CreateSaltForUser, inlined. The Guid written here is
                // the one hashed below, so both must use the same value.
                salt = Guid.NewGuid();
                byte[] bSalt = ((Guid)salt).ToByteArray();
                using (SqlConnection connection = new SqlConnection(connectionString))
                    connection
                        .Execute("Password_UpdateSalt",
                        new { userId, salt = bSalt },
                        commandType: CommandType.StoredProcedure);
            }
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            // Converted again from salt so it covers both a looked-up salt and the one just made.
            byte[] bSalt2 = ((Guid)salt).ToByteArray();
            int iterations = 30000;
            // Iterations and salt conversion must match UpdatePasswordForUser and
            // DoesPasswordMatchForUser.
            byte[] hashBytes = PasswordHashing.HashPassword(passwordBytes, bSalt2, iterations);

            using (SqlConnection connection = new SqlConnection(connectionString))
                connection
                    .Execute("Password_UpdateHash",
                    new { userId, hash = hashBytes },
                    commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// This function will check to see if the provided user needs to change his/her password.
        /// </summary>
        /// <param name="userId">User ID of the user.</param>
        /// <returns>BOOL</returns>
        public bool UserNeedsPasswordChange(string userId)
        {
            string queryText = @"
SELECT ChangePassword
FROM [WeldeRio].[dbo].[RHA]
WHERE RHA_ID = @RhaId
";
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                string changePasswordFlag = connection
                    .Query<string>(queryText, new { RhaId = userId })
                    .FirstOrDefault();

                // "y" and "Y" both mean a change is needed. A missing row, NULL, empty or any
                // other value means no change.
                return !string.IsNullOrEmpty(changePasswordFlag) && changePasswordFlag.ToUpper() == "Y";
            }
        }

        /// <summary>
        /// This function will validate if the user has permission for a particular permission in a team, department, or hospital and also
        /// if they have a role that allows it in any of them.
        /// </summary>
        /// <param name="permission">The permission to check permissions for: This is the name of the permission stored in Trace.</param>
        /// <param name="hospitalId">The id of the hospital to check if the team has permissions for.</param>
        /// <param name="departmentId">The id of the department to check if the team has permissions for.</param>
        /// <param name="teamId">The id of the team to check if the team has permissions for.</param>
        /// <param name="userId">The user id of the user attempting to find the permissions.</param>
        /// <returns>TRUE if user has permission, FALSE if user does not have the permission.</returns>
        public string GetUserPermission(string permission, string hospitalId, string departmentId, string teamId, string userId)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Returns the single value from User_GetUserPermissions, or null when it returns
                // no row. More than one row throws.
                return connection
                    .Query<string>("User_GetUserPermissions",
                    new
                    {
                        @UserId = userId,
                        @DepartmentId = departmentId,
                        @TeamId = teamId,
                        @HospitalId = hospitalId,
                        @Permission = permission
                    },
                    commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();
            }
        }

        public void GetUserBasicAccountInfo(string userId, out string hospitalId, out string departmentId, out string teamId)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                dynamic usersBasicAccountInfo = connection
                    .Query("User_GetTeamDepartmentHospital",
                    new { userId },
                    commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();

                // No row sets all three out values to null. SingleOrDefault throws if the
                // procedure returns more than one row.
                if (usersBasicAccountInfo == null)
                {
                    hospitalId = null;
                    departmentId = null;
                    teamId = null;
                }
                else
                {
                    // The row is dynamic, so these column names are only checked at runtime.
                    hospitalId = usersBasicAccountInfo.HospitalID;
                    departmentId = usersBasicAccountInfo.DepartmentID;
                    teamId = usersBasicAccountInfo.TeamID;
                }
            }
        }

        public UserStatus GetUserStatus(string userId)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // SingleOrDefault gives '\0' when no row comes back, and that maps to Inactive
                // below. More than one row throws.
                char activeFlag = connection
                    .Query<char>("User_GetUserStatus",
                        new { userId },
                        commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();

                return ActiveFlagToUserStatus(activeFlag);
            }
        }

        public void SetUserStatus(string userId, UserStatus status)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // The flag written here must be one that ActiveFlagToUserStatus reads back to the
                // same status.
                char activeFlag = UserStatusToActiveFlag(status);
                connection
                    .Execute("User_UpdateUserStatus",
                        new { userId, activeFlag },
                        commandType: CommandType.StoredProcedure);
            }
        }

        private UserStatus ActiveFlagToUserStatus(char activeFlag)
        {
            switch (activeFlag)
            {
                case 'Y':
                    return UserStatus.Active;
                case 'N':
                    return UserStatus.Inactive;
                case 'X':
                    return UserStatus.Disabled;
                case 'T':
                    return UserStatus.Terminated;
                default:
                    // Unknown flags and the '\0' from a missing user both map to Inactive.
                    return UserStatus.Inactive;
            }
        }

        private char UserStatusToActiveFlag(UserStatus status)
        {
            switch (status)
            {
                case UserStatus.Active:
                    return 'Y';
                case UserStatus.Inactive:
                    return 'N';
                case UserStatus.Disabled:
                    return 'X';
                case UserStatus.Terminated:
                    return 'T';
                default:
                    // Enum values not listed here are stored as 'N'.
                    return 'N';
            }
        }

        public bool ValidateLicenseForProduct(TraceProductLicenses product, string userId)
        {
            string licenseName;
            switch (product)
            {
                case TraceProductLicenses.Tracker:
                    licenseName = "LicenseTracker";
                    break;
                case TraceProductLicenses.TQA:
                    licenseName = "LicenseTQA";
                    break;
                case TraceProductLicenses.PixCert:
                    licenseName = "LicensePixCert";
                    break;
                case TraceProductLicenses.TVAR:
                    licenseName = "LicenseTVAR";
                    break;
                case TraceProductLicenses.TVOD:
                    licenseName = "LicenseTVOD";
                    break;
                case TraceProductLicenses.F2F:
                    licenseName = "LicenseF2F";
                    break;
                case TraceProductLicenses.ScreenRecording:
                    licenseName = "LicenseScreenRecording";
                    break;
                default:
                    // Each of the three license switches must list every product. One missing from
                    // a switch throws ArgumentException before any database call.
                    throw new ArgumentException("Unknown Trace Product License - ValidateLicenseForProduct needs to be updated.");
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // The column name is spliced into the SQL text because column names cannot be
                // parameters. It only ever comes from the fixed switch above, so a new product
                // needs a case here and in the two methods below.
                bool? hasActiveLicense = connection.Query<bool?>($"SELECT {licenseName} FROM RHA WHERE RHA_ID = @userId",
                        new { userId },
                        commandType: CommandType.Text)
                    .SingleOrDefault();

                // A missing row and a NULL column both come back as null, and both count as
                // licensed. Only an explicit false in the column denies the product.
                return hasActiveLicense ?? true;
            }
        }

        public void UpdateLicenseForProduct(TraceProductLicenses product, string userId, bool hasActiveLicense)
        {
            string licenseName;
            switch (product)
            {
                case TraceProductLicenses.Tracker:
                    licenseName = "LicenseTracker";
                    break;
                case TraceProductLicenses.TQA:
                    licenseName = "LicenseTQA";
                    break;
                case TraceProductLicenses.PixCert:
                    licenseName = "LicensePixCert";
                    break;
                case TraceProductLicenses.TVAR:
                    licenseName = "LicenseTVAR";
                    break;
                case TraceProductLicenses.TVOD:
                    licenseName = "LicenseTVOD";
                    break;
                case TraceProductLicenses.F2F:
                    licenseName = "LicenseF2F";
                    break;
                case TraceProductLicenses.ScreenRecording:
                    licenseName = "LicenseScreenRecording";
                    break;
                default:
                    throw new ArgumentException("Unknown Trace Product License - UpdateLicenseForProduct needs to be updated.");
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // The column comes from the fixed switch above, while the value goes in as a
                // parameter.
                connection.Execute($"UPDATE RHA SET {licenseName} = @hasActiveLicense WHERE RHA_ID = @userId",
                        new { userId, hasActiveLicense },
                        commandType: CommandType.Text);
            }
        }

        public void UpdateLicenseLastUsedForProduct(TraceProductLicenses product, string userId)
        {
            string lastUsedLicenseName;
            switch(product)
            {
                case TraceProductLicenses.Tracker:
                    lastUsedLicenseName = "LicenseTrackerLastUsed";
                    break;
                case TraceProductLicenses.TQA:
                    lastUsedLicenseName = "LicenseTQALastUsed";
                    break;
                case TraceProductLicenses.PixCert:
                    lastUsedLicenseName = "LicensePixCertLastUsed";
                    break;
                case TraceProductLicenses.TVAR:
                    lastUsedLicenseName = "LicenseTVARLastUsed";
                    break;
                case TraceProductLicenses.TVOD:
                    lastUsedLicenseName = "LicenseTVODLastUsed";
                    break;
                case TraceProductLicenses.F2F:
                    lastUsedLicenseName = "LicenseF2FLastUsed";
                    break;
                case TraceProductLicenses.ScreenRecording:
                    lastUsedLicenseName = "LicenseScreenRecordingLastUsed";
                    break;
                default:
                    throw new ArgumentException("Unknown Trace Product License - UpdateLicenseLastUsedForProduct needs to be updated.");
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // GETDATE uses the database server's clock, not the application's.
                connection.Execute($"UPDATE RHA SET {lastUsedLicenseName} = GETDATE() WHERE RHA_ID = @userId",
                        new { userId },
                        commandType: CommandType.Text);
            }
        }


        public void AuditLoginAttempt(LoginAuditAttempt loginAuditAttempt)
        {
			// Null or empty EventSource and TraceApplication become "NOT_CAPTURED". This changes
			// the caller's object before the insert.
			loginAuditAttempt.EventSource = string.IsNullOrEmpty(loginAuditAttempt.EventSource) ? "NOT_CAPTURED" : loginAuditAttempt.EventSource;
			loginAuditAttempt.TraceApplication = string.IsNullOrEmpty(loginAuditAttempt.TraceApplication) ? "NOT_CAPTURED" : loginAuditAttempt.TraceApplication;

			using (var connection = new SqlConnection(connectionString))
            {
                // Only these eight properties are sent. A new audit field must be added here as
                // well.
                connection.Execute(
                    "AuditLoginAttempts_Insert",
                    new { loginAuditAttempt.TraceApplication, loginAuditAttempt.DateLogged, loginAuditAttempt.EventSource, loginAuditAttempt.IpAddress, loginAuditAttempt.IsSuccessful, loginAuditAttempt.Keywords, loginAuditAttempt.LoginUser, loginAuditAttempt.OldTraceUserId },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        public int GetFailedLoginCountFromLast15Min(string ipAddress)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                // SingleOrDefault yields 0 when the procedure returns no row. More than one row
                // throws.
                return connection.Query<int>("AuditLoginAttempts_RetrieveCountForPast15Min", new { IpAddress = ipAddress }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }
        #endregion
    }
}
