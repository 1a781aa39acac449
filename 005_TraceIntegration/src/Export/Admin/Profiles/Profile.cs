using System;
using System.Collections.Generic;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Admin.Profiles
{
    /// <summary>
    /// Serves both as a data holder for profile fields and as an entry point for profile data
    /// access. The parameterless constructor leaves CurrentServer null, so the data methods need it
    /// set first.
    /// </summary>
    public class Profile
    {
        #region Constructor

        public Profile(Server currentServer)
        {
            CurrentServer = currentServer;
        }
        /// <summary>
        /// This is used by MVC in the current Admin app for Trace. Since it is MVC it does
        /// not support customized constructors
        /// </summary>
        public Profile()
        {
        }

        #endregion Constructor

        #region Properties

        public Server CurrentServer { get; set; }

        public Guid TransferProfileID { get; set; }

        public string TransferProfileName { get; set; }

        public bool IsEnabled { get; set; }

        #endregion Properties

        #region Methods

            /// <summary>
            /// Determines if the teamId already exists elsewhere and is active
            /// (TransferProfileSettings:IsEnabled). If this is true it means we would violate a key when we attempt
            /// to add the team and need to return false or else error to user.
            /// </summary>
            /// <param name="teamId"></param>
            /// <returns></returns>
            public bool TeamHasActiveProfile(string teamId)
            {
                var pda = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                return pda.TeamHasActiveProfile(teamId);
            }

            /// <summary>
            /// If the table cotains a profiosaccess for this teamID
            /// this method gets the profile specific settings.
            /// </summary>
            /// <param name="teamId"></param>
            /// <returns></returns>
            public Profile GetProfileForTeam(string teamId)
            {
                var pda = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                return LoadProfileFromRow(pda.GetProfileForTeam(teamId));
            }

            /// <summary>
            /// A quick check if a team already has a profile. This is to be used before add to provide us with
            /// user error message to reduce key violations if possible
            /// </summary>
            /// <param name="teamId"></param>
            /// <returns></returns>
            public bool ProfileExistsForTeam(string teamId)
            {
                var pda = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                return pda.ProfileExistsForTeam(teamId);
                
            }

            /// <summary>
            /// Get a list of all the profiles
            /// </summary>
            /// <returns></returns>
            public List<TransferProfileItem> GetProfiles()
            {
                var dataaccess = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                return dataaccess.GetProfiles();
            }

            public List<TransferProfileItem> GetProfile(Guid transferProcessId)
            {
                var dataaccess = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                return dataaccess.GetProfile(transferProcessId);
            }


            /// <summary>
            /// gets all the transfer settings including in active ones.
            /// Presentation Layer consumption only
            /// </summary>
            /// <returns></returns>
            public List<TransferProfileItem> GetProfilesAdmin()
            {
                var dataaccess = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                return dataaccess.GetProfilesAdmin();
            }


            /// <summary>
            /// Create a new Transfer Profile
            /// </summary>
            /// <param name="transferProfileName"></param>
            /// <param name="isEnabled"></param>
            public void CreateProfile(string transferProfileName, bool isEnabled)
            {
                var pda = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                pda.CreateProfile(transferProfileName, isEnabled);
            }

        /// <summary>
        /// Create a new profile, but with a specific profile id. This allows you to create the profile and then create a 
        /// task in DotNetTasks with the profile id
        /// </summary>
        /// <param name="transferProfileId"></param>
        /// <param name="transferProfileName"></param>
        /// <param name="isEnabled"></param>
        public void CreateProfile(Guid transferProfileId, string transferProfileName, bool isEnabled)
            {
                var pda = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                pda.CreateProfile(transferProfileId, transferProfileName, isEnabled);
            }


            public void UpdateProfile(Guid transferProfileId, string transferProfileName, bool isEnabled)
            {
                var pda = new TransferProfileDataAccess(CurrentServer.AldavoDb);
                pda.UpdateProfile(transferProfileId, transferProfileName, isEnabled);
            }
            #endregion Methods

        /// <summary>
        /// Copies only id, name and enabled flag. Null input gives null, which callers rely on
        /// through ?. checks.
        /// </summary>
        private Profile LoadProfileFromRow(TransferProfileItem profileSettings)
        {
            if (profileSettings == null)
            {
                return null;
            }

            return new Profile
            {
                TransferProfileID = profileSettings.TransferProfileID,
                TransferProfileName = profileSettings.TransferProfileName,
                IsEnabled = profileSettings.IsEnabled
            };
        }
    }
}
