/*
 * Fax favorite rows, loaded by joining a user's own favorites with those of the user's home team.
 */
using LandaRen.Core;
using LandaRen.Core.Utilities;
using System.Collections.Generic;
using System;
using Trace.Common.Clients.DataAccess;

namespace Trace.Common.Clients.Fax
{
    public class FaxFavorite
    {
        public int FaxFavoriteID { get; set; }
        public string UserID { get; set; }
        public string TeamID { get; set; }
        public string PhoneNumber { get; set; }
        public string DestinationName { get; set; }
        public int ServerID { get; set; }

        public static List<FaxFavorite> GetFaxFavorites(string userId, string connectionString)
        {
            List<FaxFavorite> faxFavorites;

            try
            {
                // Team favorites are appended after the user's own, and entries that appear in
                // both lists are not removed.
                faxFavorites = ClientDataAccess.GetFaxFavoritesForUser(userId, connectionString);
                var faxFavoritesForTeam = ClientDataAccess.GetFaxFavoritesForTeam(ClientDataAccess.GetHomeTeamForUser(userId, connectionString), connectionString);
                if (faxFavoritesForTeam.Count > 0)
                    foreach (FaxFavorite favorite1 in faxFavoritesForTeam)
                        faxFavorites.Add(favorite1);
            }
            catch (Exception ex)
            {
                // Any failure, including one in the team lookup after the user's list has loaded,
                // discards everything and returns an empty list, never null.
                faxFavorites = new List<FaxFavorite>();
                Log.LogException((ApplicationEnum)45, "FaxFavorite.GetFaxFavorites", "User ID: " + userId, ex);
            }
            return faxFavorites;
        }
    }
}
