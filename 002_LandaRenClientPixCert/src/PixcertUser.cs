/*
 * Holds the signed-in user's profile and preferences and performs the startup login. Login first
 * trusts a stored profile file, but only when a production base URI is already configured.
 * Otherwise it prompts for credentials and calls ActivateUser. ActivateUser resolves the server
 * URI from the user ID and activates the account through an API connection. On success it records
 * the URI in the application settings and persists the profile and preferences through
 * SaveUserSettings. Both paths set IsLoggedIn, which Login reads after each activation attempt.
 * GetUserFlagValue and DeleteUserSettings log their failures instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Trace.Common.Clients;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class PixcertUser
    {
        #region Constructors
        public PixcertUser()
        {
        }
        #endregion

        #region Public Properties
        public User UserSettings
        {
            get;
            set;
        }

        public UserPreferencesData UserPreferences
        {
            get;
            set;
        }


        
        public bool IsLoggedIn
        {
            get;
            set;
        }
        #endregion

        #region Public Methods
        public static string UserProfileFilePath
        {
            get { return Path.Combine(Globalvar.UsersDirectory, "userprofile.json"); }
        }

        /// <summary>
        /// If UserSettings or its flag collection is null, the resulting exception is logged and an
        /// empty string is returned.
        /// </summary>
        public string GetUserFlagValue(string keyName)
        {
            string result;
            try
            {
                var pair = UserSettings.UserFlags.FirstOrDefault(e => e.Key == keyName);
                result = pair.Value;
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "PixCertUser.GetUserFlagValue", "keyName: " + keyName, e, System.Diagnostics.TraceEventType.Error);
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// The profile is written first. When no preferences are in memory, they are loaded from
        /// disk so that a preferences file is still written.
        /// </summary>
        public void SaveUserSettings()
        {
            User.WriteToFile(UserSettings, UserProfileFilePath);
            if (UserPreferences == null) { UserPreferences = UserPreferencesData.LoadFromFile(); }
            UserPreferencesData.WriteToFile(UserPreferences);
        }

        public void DeleteUserSettings()
        {
            try
            {
                if (File.Exists(UserProfileFilePath))
                {
                    File.Delete(UserProfileFilePath);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "PixCertUser.DeleteUserSettings", "File Path: " + UserProfileFilePath, e, System.Diagnostics.TraceEventType.Error);
            }

        }

        public bool Login()
        {
            // If stored user data exists, attempt to load it into memory
            if (File.Exists(UserProfileFilePath) && !string.IsNullOrWhiteSpace(Globalvar.ApplicationSettings.ProductionBaseUri))
            {
                // A stored profile counts as logged in only if it is both active and licensed.
                // This path shows no dialog.
                UserSettings = User.LoadFromFile(UserProfileFilePath);
                IsLoggedIn = UserSettings.IsActive && UserSettings.IsLicensed;
                return IsLoggedIn;
            }

            // Otherwise, prompt login dialog for credentials to send for live activation
            var loginData = Utilities.GetLoginCredentials();
            // The counter starts at 1 and rises before each attempt, so the < 4 check allows three
            // attempts, at counter values 2, 3 and 4. After the third attempt the counter is 4,
            // and no new prompt is shown.
            var loginCounter = 1;
            var success = false;
            while (!loginData.Cancelled && !success && loginCounter < 4)
            {
                loginCounter += 1;
                ActivateUser(loginData);
                var message = "PixCert activation was successful.";
                // Success is assumed and then cleared. ActivateUser sets IsLoggedIn from IsActive
                // alone, so an active but unlicensed account reaches the licence check below.
                success = true;
                if (IsLoggedIn)
                {
                    if (!UserSettings.IsLicensed)
                    {
                        message = "We're sorry, but you are not currently licensed to use PixCert.";
                        success = false;
                    }
                }
                else
                {
                    message = "PixCert activation failed with the credentials provided.";
                    success = false;
                }
                // This box appears after every attempt, in addition to any error box that
                // ActivateUser already showed.
                MessageBox.Show(message, "PixCert");
                if (!success && loginCounter < 4) loginData = Utilities.GetLoginCredentials();
            }

            return success;
        }

        /// <summary>
        /// Reports its outcome only through IsLoggedIn and UserSettings. Each early return leaves
        /// IsLoggedIn false. Settings are saved only when the account is both active and licensed.
        /// </summary>
        private void ActivateUser(LoginData loginData)
        {
            var productionBaseUri = Utilities.GetProductionBaseUri(loginData.UserID);

            if (string.IsNullOrWhiteSpace(productionBaseUri))
            {
                var message = "PixCert was unable to retrieve the URL address for the production server. Please contact customer support for a resolution.";
                MessageBox.Show(message, "PixCert Activation Failed", MessageBoxButtons.OK);
                IsLoggedIn = false;
                return;
            }

            var apiBridge = Utilities.GetApiConnection(productionBaseUri);
            if (apiBridge == null)
            {
                var message = "The URL address for the production server is improperly formatted or is invalid. Please contact customer support for a resolution.";
                MessageBox.Show(message, "PixCert Activation Failed", MessageBoxButtons.OK);
                IsLoggedIn = false;
                return;
            }

            var result = apiBridge.ActivateUser(loginData.UserID, loginData.Password, ApplicationTypes.PixCert);
            // UserSettings is replaced even when activation fails, so a failed attempt leaves it
            // null.
            UserSettings = result.UserData;
            if (UserSettings == null)
            {
                IsLoggedIn = false;
                if (result.ActivationException != null) Log.LogException(ApplicationEnum.Client, "PixCertUser.ActivateUser", "", result.ActivationException, System.Diagnostics.TraceEventType.Error);
                return;
            }
            IsLoggedIn = UserSettings.IsActive;
            if (!IsLoggedIn || !UserSettings.IsLicensed) return;

            // The URI is saved only when none is configured, so an existing value is never
            // overwritten. Once the URI and the profile file both exist, the next Login takes the
            // stored-profile path.
            if (string.IsNullOrWhiteSpace(Globalvar.ApplicationSettings.ProductionBaseUri))
            {
                Globalvar.ApplicationSettings.ProductionBaseUri = productionBaseUri;
                AppSettings.WriteToFile(Globalvar.ApplicationSettings);
            }

            SaveUserSettings();
        }
        #endregion
    }
}
