using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Trace.Common.Setup.DataAccess;
using Trace.Common.Users;
using Trace.Common.Users.Models;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Common.Clients
{
    /// <summary>
    /// Client-side profile of a user, which can be cached as JSON and is built from several
    /// database lookups in GetUser.
    /// </summary>
    public class User
    {
        #region Properties
        /// <summary>
        /// Gets or sets the user unique identifier.
        /// </summary>
        /// <value>
        /// The user unique identifier.
        /// </value>
        public string UserID { get; set; }

        /// <summary>
        /// Gets or sets the server unique identifier.
        /// </summary>
        /// <value>
        /// The server unique identifier.
        /// </value>
        public int ServerID { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the home team.
        /// </summary>
        /// <value>
        /// The home team.
        /// </value>
        public string HomeTeam { get; set; }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>
        /// The phone number.
        /// </value>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the URI for the base rest URI for the user.
        /// </summary>
        /// <value>
        /// The access URI.
        /// </value>
        public string BaseUri { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="User"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="User"/> is licensed.
        /// </summary>
        /// <value>
        /// <c>true</c> if licensed; otherwise, <c>false</c>.
        /// </value>
        public bool IsLicensed { get; set; }

        /// <summary>
        /// Gets or sets the user flags.
        /// </summary>
        /// <value>
        /// The user flags.
        /// </value>
        public Dictionary<string, string> UserFlags { get; set; }

        /// <summary>
        /// Gets or sets the fax settings.
        /// </summary>
        /// <value>
        /// The fax settings.
        /// </value>
        public Fax.ClientFaxSettings FaxSettings { get; set; }

        /// <summary>
        /// Gets or sets the payer list.
        /// </summary>
        /// <value>
        /// The payer list.
        /// </value>
        public List<string> PayerList { get; set; }

        /// <summary>
        /// Gets or sets the standard email favorites.
        /// </summary>
        /// <value>
        /// The standard email favorites.
        /// </value>
        public List<StandardEmailFavorite> StandardEmailFavorites { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is standard email enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is standard email enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsStandardEmailEnabled { get; set; }

        /// <summary>
        /// Gets or sets the standard fields.
        /// </summary>
        /// <value>
        /// The standard fields.
        /// </value>
        public List<StandardField> StandardFields { get; set; }

        /// <summary>
        /// Gets or sets the custom fields.
        /// </summary>
        /// <value>
        /// The custom fields.
        /// </value>
        public List<Core.CustomField> CustomFields { get; set; }

        /// <summary>
        /// Gets or sets the assignment favorites.
        /// </summary>
        /// <value>
        /// The assignment favorites.
        /// </value>
        public List<Transactions.Models.AssignmentFavoritesDetails> AssignmentFavorites { get; set; }

        /// <summary>
        /// Gets or sets the fax attachment favorites.
        /// </summary>
        /// <value>
        /// The fax attachment favorites.
        /// </value>
        public List<Documents.UserDocument> FaxAttachmentFavorites { get; set; }
        #endregion
        #region Method - LoadFromFile
        /// <summary>
        /// Loads from file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static User LoadFromFile(string filePath)
        {
            try
            {
                // This uses default serializer settings, unlike TransactionMetadata, so the JSON
                // has to match the property types. Any failure gives a logged null.
                return JsonConvert.DeserializeObject<User>(System.IO.File.ReadAllText(filePath));
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ArcSendClient, "User.LoadFromFile", "File Name: " + filePath, ex);
                return null;
            }
        }
        #endregion
        #region Method - WriteToFile
        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="filePath">The file path.</param>
        public static void WriteToFile(User user, string filePath)
        {
            // This replaces any existing file with no check, and exceptions are passed to the
            // caller.
            System.IO.File.WriteAllText(filePath, JsonConvert.SerializeObject(user, Formatting.Indented));

        }
        #endregion
        #region Method - LoginUser
        /// <summary>
        /// Logins the user.
        /// </summary>
        /// <param name="userId">The user unique identifier.</param>
        /// <param name="password">The password.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="loginAuditAttempt">The login audit attempt for auditing purposes.</param>
        /// <returns></returns>
        public static UserLoginResult LoginUser(string userId, string password, string connectionString, LoginAuditAttempt loginAuditAttempt)
        {
            // This is created before the try, so the catch block can mark it as failed and return
            // it.
            var result = new UserLoginResult();
            try
            {

                // This stays null unless directory login is enabled and a domain is configured;
                // SignIn receives null in that case.
                List<string> activeDirectoryDomainList = null;

                if (GlobalVar.Settings.GlobalIsActiveDirectoryLoginEnabled)
                {
                    var domain = GlobalVar.Settings.GlobalActiveDirectoryDomain;
                    if (!string.IsNullOrWhiteSpace(domain))
                    {
                        // Domains are separated by a pipe, so "a|b" becomes two entries. Empty
                        // pieces, as in "a||b", are kept.
                        activeDirectoryDomainList = domain.Split('|').ToList();
                    }
                }

                // Sign-in is checked against the PixCert license only, whatever application calls
                // this. The password and connectionString parameters are not used for the
                // database; the current server's WeldeRioDb is used.
                result = Trace.Common.Users.Authentication.SignIn(GlobalVar.Settings.CurrentServer.WeldeRioDb, userId, password, activeDirectoryDomainList, new List<Trace.Common.Users.TraceProductLicenses>
                {
                    TraceProductLicenses.PixCert
                });
                if (result.Success == false)
                {
                    // The user ID and error code are logged; the password is not.
                    Log.LogDetail(ApplicationEnum.ArcSendClient, "User.LoginUser", $"User login failed for {userId}: {result.ErrorCode}", null, TraceEventType.Warning);

                    loginAuditAttempt.IsSuccessful = false;

                    switch (result.ErrorCode)
                    {
                        case UserLoginErrorCodes.UnmappedDomainAccount:
                        case UserLoginErrorCodes.NoValidDomainsSpecified:

                            // Both domain error codes share one keyword prefix, and only the
                            // trailing text tells them apart.
                            var errorText = result.ErrorCode == UserLoginErrorCodes.NoValidDomainsSpecified ? "No Valid Domain(s) Specified" : "Unmapped Domain Account";
                            // Audit keywords are pipe-separated: outcome, then category, then
                            // detail.
                            loginAuditAttempt.Keywords = $"Authentication Failure|LDAP|{errorText}";
                            break;
                        case UserLoginErrorCodes.TraceCredentialsNotAllowed:
                            loginAuditAttempt.Keywords = "Authentication Failure|LDAP|Domain Credentials Invalid";
                            break;
                        case UserLoginErrorCodes.UnlicensedUser:
                            loginAuditAttempt.Keywords = "Authentication Failure|License|Unlicensed User";
                            break;
                        default:
                            loginAuditAttempt.Keywords = "Authentication Failure|Invalid Credentials";
                            break;
                    }
                }
                else
                {
                    loginAuditAttempt.IsSuccessful = true;
                    loginAuditAttempt.Keywords = "Authenticated";
                    // The user ID is set only on success, so failed attempts keep whatever value
                    // the caller put in.
                    loginAuditAttempt.OldTraceUserId = result.UserID;
                }
                
                // Every attempt is audited, successful or not. If the audit throws, the catch
                // block turns an otherwise successful login into UnexpectedError.
                Trace.Common.Users.User.AuditLoginAttempt(loginAuditAttempt, GlobalVar.Settings.CurrentServer.WeldeRioDb);
                return result;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ArcSendClient, "User.LoginUser", "Error logging in " + userId, ex);
                result.Success = false;
                result.ErrorCode = UserLoginErrorCodes.UnexpectedError;
                return result;
            }
        }
        #endregion
        #region Method - GetUser
        /// <summary>
        /// Only name, team and active state come from the row; GetUser fills in everything else.
        /// </summary>
        private static User LoadUserFromRow(Clients.DataAccess.ClientDataSet.UserRow row)
        {
            if (row == null)
                return null;

            var u = new User
            {
                FirstName = row.IsFirstNameNull() ? string.Empty : row.FirstName,
                HomeTeam = row.IsHomeTeamNull() ? string.Empty : row.HomeTeam,
                IsActive = row.IsActiveNull() || Change.ToBool(row.Active),
                LastName = row.IsLastNameNull() ? string.Empty : row.LastName,
                
            };

            return u;
        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="userId">The user unique identifier.</param>
        /// <param name="applicationType">Type of the application.</param>
        /// <returns></returns>
        public static User GetUser(string userId, ApplicationTypes applicationType)
        {
            try
            {
                var server = new Server();
                // The server and the application config are both built here, and every lookup
                // below uses the AldavoDb of this same server.
                var applicationConfig = new ApplicationConfig(server);

                var user = LoadUserFromRow(DataAccess.ClientDataAccess.GetUser(userId, server.AldavoDb));
                // A missing user row gives null before any further lookups run.
                if (user == null)
                    return null;

                user.UserID = userId;
                user.ServerID = server.ServerID;
                // HomeTeam is taken from the row and may be an empty string, which then goes on to
                // the flag and favorites lookups.
                user.UserFlags = GetUserFlags(user.UserID, user.HomeTeam, applicationType, server.AldavoDb);
               user.FaxSettings = Fax.ClientFaxSettings.GetFaxSettings(userId, server.AldavoDb);
               user.PayerList = DataAccess.ClientDataAccess.GetPayerList(userId, server.AldavoDb);
               user.StandardFields = StandardField.GetStandardFields(userId, server.AldavoDb);
                user.CustomFields = Core.CustomField.GetCustomFields(userId, applicationType, server.AldavoDb);
                user.FaxAttachmentFavorites = Documents.UserDocument.GetAssignedDocuments(user.HomeTeam, Documents.DocumentAssignmentUseTypes.Fax, server.AldavoDb);
                user.StandardEmailFavorites = StandardEmailFavorite.GetStandardEmailFavorites(userId, server.AldavoDb);
                // Standard email is enabled only when a local SMTP setting exists and is not
                // blank.
                user.IsStandardEmailEnabled = !String.IsNullOrWhiteSpace(applicationConfig.GetSettingValue(ApplicationConfigTypes.SmtpTransactionLocal, "TASK_EMAIL_TRANSACTION_LOCAL_SMTP", String.Empty));
               
                // A failure while loading assignment favorites is logged and left as null, so the
                // rest of the profile still loads.
                try
                {
                    var assignments = new Trace.Common.Transactions.Assignments(server);
                    user.AssignmentFavorites = assignments.GetAssignmentFavorites(user.UserID, user.HomeTeam); 
                }
                catch(Exception assignmentXc) { Log.LogException(ApplicationEnum.ArcSendClient, "User.GetUser:GetAssignments","User ID: "+ userId, assignmentXc); }

                user.BaseUri = GetBaseRestUriForUser(userId, server.AldavoDb);
                // If this lookup fails or the application type is not supported, it gives false
                // rather than an error.
                user.IsLicensed = IsUserLicensed(userId, applicationType);

                return user;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ArcSendClient, "User.GetUser", "User ID: " + userId, ex);
                return null;
            }
        }
        #endregion
        #region Method - IsUserLicensed
        /// <summary>
        /// Only PixCert, TVOD and ScreenRecording map to a license; any other application type
        /// counts as unlicensed, and an exception also gives false.
        /// </summary>
        private static bool IsUserLicensed(string userId, ApplicationTypes applicationType)
        {
            try
            {
                TraceProductLicenses license;

                switch (applicationType)
                {
                    case ApplicationTypes.PixCert:
                        license = TraceProductLicenses.PixCert;
                        break;
                    case ApplicationTypes.TVOD:
                        license = TraceProductLicenses.TVOD;
                        break;
                    case ApplicationTypes.ScreenRecording:
                        license = TraceProductLicenses.ScreenRecording;
                        break;
                    default:
                        return false;
                }

                List<TraceProductLicenses> availableLicensed;
                // The list of available licenses is discarded; only the pass or fail result is
                // used.
                return Users.TraceLicense.ValidateLicense(new List<TraceProductLicenses>{license}, userId, out availableLicensed);
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.ArcSendClient, "User.IsUserLicensed", "User ID: " + userId, e);
                return false;
            }
        }
        #endregion
        #region Method - GetUserFlags
        /// <summary>
        /// Gets the user flags.
        /// </summary>
        /// <param name="userId">The user unique identifier.</param>
        /// <param name="teamId">The team unique identifier.</param>
        /// <param name="applicationType">Type of the application.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetUserFlags(string userId, string teamId, ApplicationTypes applicationType, string connectionString)
        {
            // A partial or empty dictionary is returned when an error occurs, never null; flags
            // added before the failure are kept.
            var container = new Dictionary<string, string>();

            try
            {
                var flagDataAccess = new FlagDataAccess(connectionString);

                var flags = flagDataAccess.GetFlagsAssignedDirectlyToTeam(teamId);

                if (flags != null)
                {
                    foreach (var row in flags)
                    {
                        // When a team has the same flag name twice, the first row wins, and it
                        // also takes precedence over the fallback values added below.
                        if (container.All(e => e.Key != row.FlagName))
                        {
                            // A null Value_1 is stored as an empty string.
                            container.Add(row.FlagName, row.IsValue_1Null() ? string.Empty : row.Value_1);
                        }
                    }
                }

                // These fallbacks fill in only the keys the team did not set. They read the
                // current global server, which is not necessarily the connectionString passed in.
                switch (applicationType)
                {
                    case ApplicationTypes.PixCert:

                        // If the flag isn't there add it...
                        if (container.All(e => e.Key != "ALLOWFAILOVER"))
                        {
                            container.Add("ALLOWFAILOVER", DataAccess.ClientDataAccess.GetSKSettingValue(userId,"ALLOWFAILOVER", GlobalVar.Settings.CurrentServer.AldavoDb, false));
                        }
                        if (container.All(e => e.Key != "ALLOWIMAGESUBMISSION"))
                        {
                            container.Add("ALLOWIMAGESUBMISSION", DataAccess.ClientDataAccess.GetSKSettingValue(userId,"ALLOWIMAGESUBMISSION", GlobalVar.Settings.CurrentServer.AldavoDb, false));
                        }
                        if (container.All(e => e.Key != "SALESDEMO"))
                        {
                            container.Add("SALESDEMO", DataAccess.ClientDataAccess.GetSKSettingValue(userId,"SALESDEMO", GlobalVar.Settings.CurrentServer.AldavoDb, false));
                        }
                        if (container.All(e => e.Key != "ISPATIENTINDEXINGREQUIRED"))
                        {
                            container.Add("ISPATIENTINDEXINGREQUIRED", DataAccess.ClientDataAccess.GetSKSettingValue(userId,"ISPATIENTINDEXINGREQUIRED", GlobalVar.Settings.CurrentServer.AldavoDb, false));
                        }
                        if (container.All(e => e.Key != "VCT-IsManualFaxEntryAvailable"))
                        {
                            container.Add("VCT-IsManualFaxEntryAvailable", DataAccess.ClientDataAccess.GetSystemFlag(userId,"VCT-IsManualFaxEntryAvailable", GlobalVar.Settings.CurrentServer.AldavoDb));
                        }
                        if (container.All(e => e.Key != "VCT-EnableSecureSend"))
                        {
                            container.Add("VCT-EnableSecureSend", DataAccess.ClientDataAccess.GetSystemFlag(userId,"VCT-EnableSecureSend", GlobalVar.Settings.CurrentServer.AldavoDb));
                        }
                        if (container.All(e => e.Key != "TrackerFaxDialogFromSelection"))
                        {
                            container.Add("TrackerFaxDialogFromSelection", DataAccess.ClientDataAccess.GetSystemFlag(userId, "TrackerFaxDialogFromSelection", GlobalVar.Settings.CurrentServer.AldavoDb));
                        }
                        if (container.All(e => e.Key != "VCT-IsFaxValidationRequired"))
                        {
                            container.Add("VCT-IsFaxValidationRequired", DataAccess.ClientDataAccess.GetSystemFlag(userId,"VCT-IsFaxValidationRequired", GlobalVar.Settings.CurrentServer.AldavoDb));
                        }
                        if (container.All(e => e.Key != "VCT-IsFaxCoversheetRequired"))
                        {
                            container.Add("VCT-IsFaxCoversheetRequired", DataAccess.ClientDataAccess.GetSystemFlag(userId,"VCT-IsFaxCoversheetRequired", GlobalVar.Settings.CurrentServer.AldavoDb));
                        }
                        if (container.All(e => e.Key != "IsFaxDisabled"))
                        {
                            container.Add("IsFaxDisabled", DataAccess.ClientDataAccess.GetSystemFlag(userId,"IsFaxDisabled", GlobalVar.Settings.CurrentServer.AldavoDb));
                        }
                        if (container.All(e => e.Key != "ALLOWEXPORT"))
                        {
                            // The export flag is stored in its ToString form.
                            container.Add("ALLOWEXPORT", DataAccess.ClientDataAccess.GetExportFlag(userId,GlobalVar.Settings.CurrentServer.AldavoDb).ToString());
                        }
                        if (container.All(e => e.Key != "PATIENT_SEARCH_ENFORCE_MINIMUM_FIELDS"))
                        {
                            // 9999 is a catch-all application that all servers should have
                            var applicationConfig = new ApplicationConfig(GlobalVar.Settings.CurrentServer);
                            // If the setting is absent, "false" is stored as text.
                            container.Add("PATIENT_SEARCH_ENFORCE_MINIMUM_FIELDS", applicationConfig.GetSettingValue(ApplicationConfigTypes.AllSubmissionClients, "PATIENT_SEARCH_ENFORCE_MINIMUM_FIELDS", "false"));
                        }
                        break;

                    case ApplicationTypes.TVOD:

                        // No global setting for this.

                        break;
                }

                // Is displaying standard fields
                if (container.All(e => e.Key != "IsDisplayingStandardFields"))
                {
                    container.Add("IsDisplayingStandardFields", flagDataAccess.GetStandardFieldDisplayMode());
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.ArcSendClient, "User.GetUserFlags", "User ID: " + userId, ex);
            }

            return container;
        }
        #endregion
        #region Method - GetBaseRestUriForUser
        /// <summary>
        /// Gets the base rest URI for user.
        /// </summary>
        /// <param name="userId">The user unique identifier.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public static string GetBaseRestUriForUser(string userId, string connectionString)
        {
            // This is the per-user setting stored under the "WSURL" key.
            return Trace.Common.Clients.DataAccess.ClientDataAccess.GetSKSettingValue(userId, "WSURL", connectionString, false);

        }
        #endregion
        #region Method - GetScreenRecordingBaseUriForUser
        /// <summary>
        /// Gets the base URI for screen recording.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public static string GetScreenRecordingBaseUriForUser(string userId, string connectionString)
        {
            // This works like GetBaseRestUriForUser but reads the "SRURL" key.
            return Trace.Common.Clients.DataAccess.ClientDataAccess.GetSKSettingValue(userId, "SRURL", connectionString, false);
        }
        #endregion
    }

}
