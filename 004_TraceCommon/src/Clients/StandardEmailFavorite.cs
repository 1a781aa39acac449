/*
 * Fetches a user's saved email favorites for the user and the user's home team from the client
 * database. The list is filtered to trusted-domain addresses only when the Tracker setting
 * TASK_EMAIL_SUBJECT_ENCRYPT_KEYWORD is blank. With the keyword set, every favorite is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Clients.DataAccess;

namespace Trace.Common.Clients
{
    public class StandardEmailFavorite
    {
        public Guid EmailFavoriteId { get; set; }
        public string UserId { get; set; }
        public string TeamId { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        //************************* STATIC METHODS ***********************

        /// <summary>
        /// Gets a collection of StandardEmailFavorites that has been saved for the user
        /// </summary>
        public static List<StandardEmailFavorite> GetStandardEmailFavorites(string userId, string connectionString)
        {
            try
            {
                // GlobalVar.Settings must already be loaded because the config is read through its
                // CurrentServer; otherwise the call throws and lands in the catch.
                var emailKeyword = new ApplicationConfig(GlobalVar.Settings.CurrentServer).GetSettingValue(ApplicationConfigTypes.Tracker, "TASK_EMAIL_SUBJECT_ENCRYPT_KEYWORD", string.Empty);
                // The home team is looked up first because favorites are fetched for the user and
                // that team together.
                var teamId = ClientDataAccess.GetHomeTeamForUser(userId, connectionString);

                var caEmailFavorites = ClientDataAccess.GetStandardEmailFavorites(userId, teamId, connectionString);
                var eventAction = new Trace.Common.EventActions.EventActions(GlobalVar.Settings.CurrentServer);

                // Blank means null, empty or whitespace. For example, with no keyword configured,
                // a favorite whose address fails IsInTrustedDomain is dropped.
                return string.IsNullOrWhiteSpace(emailKeyword) ?
                        caEmailFavorites.Where(e => eventAction.IsInTrustedDomain(e.EmailAddress)).ToList() :
                        caEmailFavorites;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, @"StandardEmailFavorite.GetStandardEmailFavorites", @"User ID: " + userId, ex, System.Diagnostics.TraceEventType.Error);
            }

            // Reached only after a logged exception, so a failure looks to callers like a user
            // with no favorites.
            return new List<StandardEmailFavorite>();
        }
    }
}
