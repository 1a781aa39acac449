/*
 * Refreshes the signed-in user's profile from the server and prunes communal users who are no
 * longer active or licensed. UpdateUserData runs VerifyCommunalUsers first, then fetches, stores
 * and saves the current user's data. If the user has lost the licence, it shows a message, deletes
 * the stored profile and closes the main form. Both methods log exceptions instead of throwing
 * them.
 */
using System;
using System.Windows.Forms;
using Trace.Common.Clients;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class UserDataUpdater
    {
        /// <summary>
        /// Returns true only when fresh data arrived and the user is licensed. A null response, a
        /// lost licence or an exception returns false. IsActive is not checked here.
        /// </summary>
        public bool UpdateUserData()
        {
            try
            {
                VerifyCommunalUsers();
                var apiBridge = Utilities.GetApiConnection(string.Empty);
                var userData = apiBridge.GetUserData(Globalvar.CurrentUser.UserSettings.UserID, ApplicationTypes.PixCert);
                if (userData == null) return false;

                // The new data is saved before the licence check. If the check fails, the profile
                // file is deleted, so the next start finds no file and Login prompts for
                // credentials.
                Globalvar.CurrentUser.UserSettings = userData;
                Globalvar.CurrentUser.SaveUserSettings();
                if (Globalvar.CurrentUser.UserSettings.IsLicensed) return true;

                MessageBox.Show("We're sorry, but a profile update shows that the logged in user is not licensed to use PixCert. PixCert will now close.", "PixCert");
                Globalvar.CurrentUser.DeleteUserSettings();
                Globalvar.MainForm.CloseApplication();

                return false;
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "UserDataUpdater.StartProcess", "Error updating data for " + Globalvar.CurrentUser.UserSettings.UserID, e, System.Diagnostics.TraceEventType.Error);
                return false;
            }

        }

        /// <summary>
        /// Runs only when preferences exist, communal mode is on and the list is not empty. It
        /// makes one GetUserData call per communal user.
        /// </summary>
        public void VerifyCommunalUsers()
        {
            if (Globalvar.CurrentUser.UserPreferences == null) return;
            if (!Globalvar.CurrentUser.UserPreferences.IsCommunalModeEnabled) return;
            if (Globalvar.CommunalUserList.Count == 0) return;

            try
            {
                // Removals wait until every user has been checked, so the list is not changed
                // while it is being enumerated.
                var deleteList = new System.Collections.Generic.List<CommunalUser>();
                var apiBridge = Utilities.GetApiConnection(string.Empty);
                foreach (var user in Globalvar.CommunalUserList)
                {
                    var userData = apiBridge.GetUserData(user.UserID, ApplicationTypes.PixCert);
                    if (userData == null || !userData.IsActive || !userData.IsLicensed)
                    {
                        deleteList.Add(user);
                    }
                }

                // The file is rewritten only when a user was removed. If any GetUserData call
                // throws, no user is removed.
                if (deleteList.Count == 0) return;

                foreach (var user in deleteList) Globalvar.CommunalUserList.Remove(user);
                CommunalUser.WriteUserListToFile(Globalvar.CommunalUserList);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Client,"UserDataUpdater.VerifyCommunalUsers","",ex,System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
