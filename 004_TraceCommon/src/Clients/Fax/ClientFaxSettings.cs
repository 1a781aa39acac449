using System;
using System.Collections.Generic;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using Trace.Common.Clients.DataAccess;
using Trace.Common.Transactions.Faxes.Notes;

namespace Trace.Common.Clients.Fax
{
    /// <summary>
    /// This class is used as a transport object to make querying for and sending out common fax-related data more efficient.
    /// </summary>
    public class ClientFaxSettings
    {
        /// <summary>
        /// A list of Notes that has been assigned to the user.
        /// </summary>
        public List<Note> CoversheetNotes { get; set; }
        /// <summary>
        /// Empty when the lookup fails, because GetFaxRecipients logs and returns an empty list
        /// rather than throwing.
        /// </summary>
        public List<FaxRecipient> FaxRecipients { get; set; }
        /// <summary>
        /// Holds the user's own favourites followed by those of the user's home team.
        /// </summary>
        public List<FaxFavorite> FaxFavorites { get; set; }
        /// <summary>
        /// Loaded by hospital, not by user, so every user of the same hospital sees the same
        /// destinations.
        /// </summary>
        public List<FaxAddressBook> FaxDestinations { get; set; }
        public List<string> BlacklistNumbers { get; set; }

        /// <summary>
        /// This method is used to aggregate the needed data in a single call.
        /// </summary>
        public static ClientFaxSettings GetFaxSettings(string userId, string connectionString)
        {
            // Any failure in any of the lookups discards all the partial results, and the caller
            // receives null instead of a settings object.
            try
            {
                // Resolved first because the address book is keyed by hospital rather than by
                // user.
                var hospitalId = ClientDataAccess.GetHospitalIdForUser(userId, connectionString);

                var clientFaxSettings = new ClientFaxSettings()
                {
                    CoversheetNotes = Note.GetAssignedNotes(userId, NoteTypes.FaxCoversheetNote, connectionString),
                    FaxRecipients = FaxRecipient.GetFaxRecipients(userId, connectionString),
                    FaxFavorites = FaxFavorite.GetFaxFavorites(userId, connectionString),
                    FaxDestinations = FaxAddressBook.GetFaxDestinations(hospitalId, connectionString),
                    BlacklistNumbers = ClientDataAccess.GetBlacklistNumbers(userId, connectionString)
                };

                return clientFaxSettings;
            }
            catch (Exception ex)
            {
                // The user ID is logged so that a failed aggregation can be traced back to the
                // user who requested it.
                Log.LogException((ApplicationEnum)45, "ClientFaxSettings.GetFaxSettings", "User ID: " + userId, ex);
                return null;
            }
        }
    }
}
